/*
 * Keeps the extra-information entries of one component type, looked up by id. Public Create
 * serializes a caller object with the persistence support chosen for it, then adds a new entry or
 * updates an existing one. Only when something changed does it update the registration XML and
 * write out all component registrations. Delete removes an entry and also writes the registrations
 * out. The internal Create adds an entry from text that is already serialized and does not touch
 * the registration XML.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility
{
    [ComVisible(false)]
    internal class FactoryComponentTypeExtraInformationCollection : CollectionEvents<IFactoryComponentTypeExtraInformation> ,
                                                                        IFactoryComponentTypeExtraInformationCollection
    {
        /// <summary>
        /// Owning component type; it becomes the ComponentType of every entry this collection
        /// creates.
        /// </summary>
        private IFactoryComponentType       m_componentType;

        public FactoryComponentTypeExtraInformationCollection( IFactoryComponentType componentType)
        {
            if ( componentType == null)
                throw new ArgumentNullException("componentType", String.Format(System.Globalization.CultureInfo.InvariantCulture,
                                "{0} - The Component Type must not be 'null'", "FactoryComponentTypeExtraInformationCollection constructor"));
            m_componentType  = componentType;
        }

        #region IFactoryComponentTypeExtraInformationCollection    Members

        public virtual IFactoryComponentType  ComponentType
        {
            get { return m_componentType; }
        }

        /// <summary>
        /// Linear search for the first entry with that id, using an exact ordinal comparison; a
        /// null or empty id returns null instead of throwing.
        /// </summary>
        public virtual IFactoryComponentTypeExtraInformation this[string id]
        {
            get
            {
                if ( String.IsNullOrEmpty(id) )
                    return null;

                foreach ( IFactoryComponentTypeExtraInformation CompInfoLoop in this )
                {
                    if ( CompInfoLoop.Id == id)
                        return CompInfoLoop;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the new or existing entry for id. With info null both persist name and text are
        /// null, so the entry is stored without content, and its GetInformation later throws
        /// because it has no persist name.
        /// </summary>
        public virtual IFactoryComponentTypeExtraInformation    Create(string id, object info)
        {
            string                                  PersistName;
            string                                  PersistText;
            IFactoryComponentPersistSupport         PersistSupport;
            IFactoryComponentTypeExtraInformation   ExtraInformation;
            bool                                    ChangesMade;
            FactoryComponentTypeExtraInformation    FactoryModel;

            if ( String.IsNullOrEmpty(id) )
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The 'id' not be 'null' or blank", "FactoryComponentTypeExtraInformationCollection.Create"), "id");


            PersistName         = null;
            PersistText         = null;
            if ( info != null )
            {
                // The persistence support is chosen from the info object itself; its Name is
                // stored so GetInformation can find the same support again when reading.
                PersistSupport  = FactoryPlatform.GetPersistenceSupportToUse(info);
                if ( PersistSupport == null )
                    throw ErrorUtility.Argument("info", "{0} - No 'IFactoryComponentPersistSupport' has been registered that can support the supplied 'info' object", "FactoryComponentTypeExtraInformationCollection.Create");

                PersistName     = PersistSupport.Name   ;
                PersistText     = PersistSupport.SaveToText(info);
            }

            ExtraInformation        = this[id];
            ChangesMade             = false;

            if ( ExtraInformation == null )
            {
                // A new entry is added to this collection and to the registration XML, so this[id]
                // finds it at once.
                ExtraInformation    = new FactoryComponentTypeExtraInformation(ComponentType, id, PersistName, PersistText);
                this.Add(ExtraInformation);
                ChangesMade         = true;
            }
            else
            {
                // The cast expects every entry to be a FactoryComponentTypeExtraInformation; any
                // other implementation would throw InvalidCastException here.
                FactoryModel        = (FactoryComponentTypeExtraInformation)ExtraInformation;
                // Saving identical name and text leaves ChangesMade false, so nothing is written
                // back.
                if ( FactoryModel.PersistName != PersistName || FactoryModel.PersistText != PersistText )
                {
                    FactoryModel.PersistName    = PersistName   ;
                    FactoryModel.PersistText    = PersistText   ;
                    ChangesMade                 = true          ;
                }
            }

            if ( ChangesMade )
            {
                // Runs for both new and updated entries, so the XML entry for this id is refreshed
                // before all categories are written out.
                FactoryPlatform.RegistrationXml.AddTypeExtraInformationXml(ComponentType, ExtraInformation);
                FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
            }
            return ExtraInformation;
        }

        /// <summary>
        /// A null or empty id throws ArgumentException, while a valid id that matches no entry just
        /// returns.
        /// </summary>
        public virtual void     Delete(string id)
        {
            IFactoryComponentTypeExtraInformation   ExtraInformation;

            if (String.IsNullOrEmpty(id))
                throw new ArgumentException(String.Format(System.Globalization.CultureInfo.InvariantCulture,
                            "{0} - The 'id' not be 'null' or blank", "FactoryComponentTypeExtraInformationCollection.Delete"), "id");

            ExtraInformation = this[id];
            if ( ExtraInformation == null )
                return;

            // The entry is removed from this collection and from the registration XML, which is
            // then saved. An unknown id is silently ignored.
            this.Remove(ExtraInformation);
            FactoryPlatform.RegistrationXml.RemoveTypeExtraInformationXml(ExtraInformation);
            FactoryPlatform.RegistrationXml.WriteComponentRegistrations(FactoryPlatform.ComponentCategories);
        }


        #endregion  IFactoryComponentTypeExtraInformationCollection

        /// <summary>
        /// Builds and adds an entry from text that is already serialized, without checking for an
        /// existing id. If an id appears twice, the indexer returns the entry added first.
        /// </summary>
        internal virtual IFactoryComponentTypeExtraInformation Create(string id, string persistName, string persistText)
        {
            IFactoryComponentTypeExtraInformation   Item    = new FactoryComponentTypeExtraInformation(this.ComponentType, id, persistName, persistText);

            this.Add(Item);
            return Item;
        }

    }
}
