using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The part of a parameter that a change sent to the remote client carries. Each part has the
	/// value of its ParameterChange flag, the same code the client sends back in ParameterChanged.
	/// </summary>
	public enum ParameterChangeSendParts
	{
		Name = ParameterChange.Name,
		Description = ParameterChange.Description,
		Defaulted = ParameterChange.Defaulted,
		Validating = ParameterChange.Validating,
		Active = ParameterChange.Active,
		Enabled = ParameterChange.Enabled,
		Undefined = ParameterChange.Undefined,
		ValueDomain = ParameterChange.ValueDomain,
		FormatOutput = ParameterChange.FormatOutput,
		FormatInput = ParameterChange.FormatInput,
		Value = ParameterChange.Value,
		Text = ParameterChange.Text,
		LocalName = ParameterChange.LocalName,
		AlwaysUpdate = ParameterChange.AlwaysUpdate,
		Synchronized = ParameterChange.Synchronized
	}
}
