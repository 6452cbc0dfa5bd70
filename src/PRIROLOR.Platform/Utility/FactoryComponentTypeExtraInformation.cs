/*
 * Holds one piece of extra data attached to a component type: an id that must not be empty, and
 * optional persisted text with the name of the persistence support that reads it. GetInformation
 * follows the same steps as the component type's own version. The internal setters let the owning
 * collection update the stored text in place.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    internal class FactoryComponentTypeExtraInformation : IFactoryComponentTypeExtraInformation
    {
        /// <summary>
        /// Owning component type; never null after construction.
        /// </summary>
        private IFactoryComponentType               m_componentType;
        /// <summary>
        /// Key used by the owning collection's indexer; compared exactly, including case.
        /// </summary>
        private string                              m_id;
        private string                              m_persistName;
        private string                              m_persistText;

        public FactoryComponentTypeExtraInformation(IFactoryComponentType componentType, string id, string persistName, string persistText)
        {
            if (componentType == null)
                throw new ArgumentNullException("componentType", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The Component Type must not be 'null'", "FactoryComponentTypeExtraInformation constructor"));

            if ( String.IsNullOrEmpty(id)  )
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The 'id' not be 'null' or blank", "FactoryComponentTypeExtraInformation constructor"), "id");


            // Text without a persist name could not be read back, because GetInformation looks up
            // the reader by that name. A name with null text is allowed.
            if ( persistText  != null && String.IsNullOrEmpty(persistName) )
                throw ErrorUtility.Argument("persistName", "{0} - when 'persistInfo' is not 'null', an 'persistName' must be specified", "FactoryComponentTypeExtraInformation constructor");

            m_componentType  = componentType     ;
            m_id             = id                ;
            m_persistName    = persistName       ;
            m_persistText    = persistText       ;
        }

        #region IFactoryComponentTypeExtraInformation    Members

        public virtual IFactoryComponentType ComponentType
        {
            get { return m_componentType; }
        }

        public virtual string Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// Fills info from the stored text. It throws when the entry has no persist name or no
        /// support is registered under it, and returns without touching info when the text is null.
        /// </summary>
        public virtual void GetInformation(object info)
        {
            IFactoryComponentPersistSupport PersistSupport;

            if ( String.IsNullOrEmpty(m_persistName) )
                throw ErrorUtility.InvalidOperation("{0} - Cannot get extra persisted information, as the current Component Extra Information with id: '{1}' has no content", 
                                                        "FactoryComponentTypeExtraInformation.GetInformation",
                                                        m_id);

            if ( m_persistText == null)
                return;

            PersistSupport = FactoryPlatform.GetPersistenceSupport(m_persistName);
            if (PersistSupport == null )
                throw ErrorUtility.InvalidOperation("{0} - No persistence support has been registered for Persistence identification: '{1}'", 
                                                        "FactoryComponentTypeExtraInformation.GetInformation", 
                                                        m_persistName);

            PersistSupport.LoadFromText(info, m_persistText);
        }

        #endregion  IFactoryComponentTypeExtraInformation

        /// <summary>
        /// Changed by the collection's public Create when the same id is saved with different
        /// content; the setter does not re-check the name-and-text rule.
        /// </summary>
        internal string PersistName
        {
            get { return m_persistName; }
            set
            {
                m_persistName   = value     ;

            }
        }

        internal string PersistText
        {
            get { return m_persistText; }
            set
            {
                m_persistText   = value     ;

            }
        }
    }
}
