using System.Drawing;


namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Interface exposed by C-Sharp Nodes array. Contains changeable properties of a list of Nodes.
	/// </summary>
	public interface INodes
	{
		/// <summary>
		/// Node indices passed to the accessors below are short, so a grid holds at most 32767
		/// nodes.
		/// </summary>
		short Count { get; }

		void SetColor(short node, Color color);

		void SetValue(short node, float value);

		Color GetColor(short node);

		float GetValue(short node);
	}
}
