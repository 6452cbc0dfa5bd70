/*
 * Adds a Fail flag to SettingsEventArgs for notifications raised before a setting is applied. The
 * flag starts at the constructor's value, and handlers can change it through the virtual Fail
 * property.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    //
    // ******************************************************************
    //  CLASS:  SettingsBeforeEventArgs
    // ------------------------------------------------------------------
    //  <summary>
    //      Provides details about applying a setting.
    //  </summary>
    // ******************************************************************
    //

    [Serializable]
    [ComVisible( false )]
    public class SettingsBeforeEventArgs :
        SettingsEventArgs
    {
        #region Public data

        /// <summary>
        /// Plain field with no synchronization. When several handlers write it, the last write is
        /// what the raiser sees.
        /// </summary>
        bool fail;
        public virtual bool Fail
        {
            get { return fail; }
            set { fail = value; }
        }

        #endregion

        #region Constructors

                                // The .NET library doesn't support ISerializable
                                // 'info', 'GetData', or the deserialization constructor

        public SettingsBeforeEventArgs( SettingAction action, SettingType settingType, SettingSource settingSource, bool fail ) :
            base( action, settingType, settingSource )
        {
            // The base constructor has already stored action, type and source; only the flag is
            // kept here.
            this.fail = fail;
        }
         
        #endregion
    }
}
