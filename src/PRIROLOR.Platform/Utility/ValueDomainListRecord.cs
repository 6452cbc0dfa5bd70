/*
 * Pairs an arbitrary value with its display text as one entry of a value-domain list. The COM
 * interface members forward to the public properties, so COM and .NET callers read and write the
 * same two fields.
 */
namespace PRIROLOR.Platform.Utility
{
using System;
using System.Runtime.InteropServices;
using PRIROLOR.Platform.Utility.COM;


    [ProgId( "BKPlatform.ValueDomainListRecord" )]
    [ComVisible( true )]
    [Guid( "DE14B791-C652-4465-A005-59CD210714EF" )]
    [ClassInterface( ClassInterfaceType.None )]
    public class ValueDomainListRecord :
        IValueDomainListRecord,
        IValueDomainListRecordCOM
    {
		#region IValueDomainListRecordCOM

        /// <summary>
        /// The explicit implementation routes COM access through the public Value property, so any
        /// later logic added there applies to both kinds of caller.
        /// </summary>
        object IValueDomainListRecordCOM.Value
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }


        string IValueDomainListRecordCOM.Text
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }
        #endregion


        #region Object omplementation

        public override string ToString()
        {
            // Returns the stored text, which is null after the parameterless constructor until
            // Text is set.
            return Text;
        }

        #endregion

        #region Public data

        private object value;
        public object Value
        {
            get { return value; }
            set { this.value = value; }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        #endregion

        #region Constructors

        public ValueDomainListRecord()
        {
        }


        /// <summary>
        /// Stores both arguments as given, with no checks; either may be null.
        /// </summary>
        public ValueDomainListRecord( object value, string text )
        {
            this.value = value;
            this.text = text;
        }

        #endregion
    }
}
