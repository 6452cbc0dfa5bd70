/*
 * Mirrors the current user's preferences in the system parameters of the same name, and back.
 * Initialize pairs each readable and writable property of IPersistentDataPreferences with the
 * system parameter of that name. It then subscribes to those parameters and to the "User"
 * parameter, and loads the current user. LoadUser pushes stored preferences into the parameters,
 * and Parameter_AfterChange writes later value changes into the preferences. The loading flag
 * keeps LoadUser's own writes from being written back. Dispose removes the same subscriptions.
 */
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Keeps the system parameters that are preferences of the user (those named like a property
    /// of IPersistentDataPreferences) equal to the preferences of the current user: when the user
    /// changes they are loaded from the user, and a change of such a parameter is stored in the
    /// user's preferences. A preference the user has never stored takes the parameter's value.
    /// </summary>
    internal class UserSetup : IDisposable
    {
        private readonly Model model;
        private IParameter userParameter;
        /// <summary>
        /// parameters and properties are parallel arrays: the same index pairs a parameter with the
        /// preference property of its name.
        /// </summary>
        private IParameter[] parameters;
        private PropertyInfo[] properties;
        /// <summary>
        /// True while LoadUser writes into the parameters, so the AfterChange events those writes
        /// raise are not stored back into the preferences.
        /// </summary>
        private bool loading;

        public UserSetup(Model model)
        {
            this.model = model;
        }

        public void Initialize()
        {
            PropertyInfo[] all = typeof(IPersistentDataPreferences).GetProperties();
            System.Collections.ArrayList foundParameters = new System.Collections.ArrayList();
            System.Collections.ArrayList foundProperties = new System.Collections.ArrayList();
            foreach (PropertyInfo property in all)
            {
                // Only properties that can be both read and written take part, since values flow
                // both ways.
                if (!property.CanRead || !property.CanWrite)
                    continue;
                IParameter parameter = model.SystemParameters[property.Name];
                // A property with no system parameter of its name is skipped, which keeps the two
                // lists the same length.
                if (parameter == null)
                    continue;
                foundParameters.Add(parameter);
                foundProperties.Add(property);
                parameter.AfterChange += new ParameterEventHandler(Parameter_AfterChange);
            }
            parameters = (IParameter[])foundParameters.ToArray(typeof(IParameter));
            properties = (PropertyInfo[])foundProperties.ToArray(typeof(PropertyInfo));

            userParameter = model.SystemParameters["User"];
            // Without a "User" parameter, preferences are loaded once here and not reloaded when
            // the user changes.
            if (userParameter != null)
                userParameter.AfterChange += new ParameterEventHandler(UserParameter_AfterChange);

            LoadUser();
        }

        private void UserParameter_AfterChange(object sender, ParameterEventArgs e)
        {
            LoadUser();
        }

        /// <summary>
        /// Shows the preferences of the current user in the parameters.
        /// </summary>
        private void LoadUser()
        {
            IPersistentDataUser user = model.CurrentUser;
            if (user == null)
                return;
            // preferences is null when the user's preferences are another implementation; then
            // every parameter is read from them without the IsStored check.
            PersistentDataPreferences preferences = user.Preferences as PersistentDataPreferences;

            loading = true;
            try
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    // A preference never stored takes the parameter's current value instead; an
                    // undefined parameter leaves the preference as it is.
                    if (preferences != null && !preferences.IsStored(properties[i].Name))
                    {
                        if (!parameters[i].Undefined)
                            properties[i].SetValue(user.Preferences, ToPreference(parameters[i].Value, properties[i].PropertyType), null);
                        continue;
                    }
                    parameters[i].Value = FromPreference(properties[i].GetValue(user.Preferences, null), parameters[i]);
                }
            }
            finally
            {
                loading = false;
            }
        }

        private void Parameter_AfterChange(object sender, ParameterEventArgs e)
        {
            // Changes to parts other than the value, and writes made by LoadUser, are not stored.
            if (loading || e.Part != ParameterChange.Value)
                return;
            IPersistentDataUser user = model.CurrentUser;
            if (user == null)
                return;

            // The sender is matched by reference; a sender not in the list gives -1 and is
            // ignored.
            int i = Array.IndexOf(parameters, sender);
            if (i >= 0 && !parameters[i].Undefined)
                properties[i].SetValue(user.Preferences, ToPreference(parameters[i].Value, properties[i].PropertyType), null);
        }

        /// <summary>
        /// Preferences keep addresses as IPAddress, enum choices as their names and times of day as
        /// ticks; the parameters keep them as text, enum values and TimeSpan.
        /// </summary>
        private static object FromPreference(object value, IParameter parameter)
        {
            if (value is IPAddress)
                return value.ToString();
            // The enum type comes from the parameter's default value, since the preference holds
            // only the name.
            if (value is string && parameter.DataType == ParameterDataType.Enum)
                return Enum.Parse(parameter.DefaultValue.GetType(), (string)value);
            if (value is long && parameter.DataType == ParameterDataType.TimeSpan)
                return new TimeSpan((long)value);
            return value;
        }

        private static object ToPreference(object value, Type type)
        {
            // Null and values already of the property's type pass unchanged. For example, a
            // TimeSpan of 1 s for a long property becomes 10,000,000 ticks, and empty address text
            // becomes null.
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, value.ToString());
            if (type == typeof(IPAddress))
                return value.ToString().Length == 0 ? null : IPAddress.Parse(value.ToString());
            if (value is TimeSpan)
                return ((TimeSpan)value).Ticks;
            // Anything else is converted with the invariant culture, so the result does not depend
            // on the system locale.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
            if (parameters != null)
            {
                foreach (IParameter parameter in parameters)
                    parameter.AfterChange -= new ParameterEventHandler(Parameter_AfterChange);
            }
            if (userParameter != null)
                userParameter.AfterChange -= new ParameterEventHandler(UserParameter_AfterChange);
        }
    }
}
