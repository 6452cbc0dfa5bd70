/*
 * Turns the XML document of a device setting into per-noise-type upload and measurement switches,
 * a time-zone bias and a resend-from time. The constructor passes the raw fields to Setting, then
 * readValues walks the children of the first TerminalSetup element. It builds each switch set
 * through readControl as a 128-entry BitArray indexed by the EnmNoiseTypes value. Parse errors are
 * logged rather than thrown, so a bad document leaves values at their defaults, and a switch set
 * that was never built answers false.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace NMTStreamer
{
    /// <summary>
    /// Container to hold each Setting messages received from the device
    /// </summary>
    public class MeasurementUploadSetting : Setting
    {
        private BitArray m_uploadControl;

        private BitArray m_measurementControl;

        private int m_timeZoneBiasMinutes;//time zone in minutes absolute bias
        private long m_resendFrom;

        public MeasurementUploadSetting(Guid id, Guid type, Int64 timeBegin, Int64 timeEnd, byte[] doc )
            : base ( id, type, timeBegin, timeEnd, doc )
        {
            // By this point the base constructor has already stored the document.
            if (doc == null)
            {
                throw new NullReferenceException("doc");
            }

            readValues(doc);
        }

        private void readValues(byte[] doc)
        {
            try
            {
                // Reset before parsing, so a missing or unknown TimeZone, or an exception raised
                // before it is read, leaves a bias of 0.
                m_timeZoneBiasMinutes = 0;
                using (MemoryStream aMemoryStream = new MemoryStream(doc))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, loading does not fetch external DTDs or entities that the
                    // document references.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(aMemoryStream);
                    XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("TerminalSetup");
                    // Only the direct children of the first TerminalSetup element are read. If
                    // there is no such element, Item(0) is null and the resulting exception is
                    // caught and logged below. A repeated child name overwrites the earlier value.
                    XmlNodeList xmlChildNodeList = xmlNodeList.Item(0).ChildNodes;
                    PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone tzone;
                    foreach (XmlNode itemNode in xmlChildNodeList)
                    {
                        if ("TimeZone" == itemNode.Name)
                        {
                            tzone = PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone.GetTimeZoneByName(itemNode.FirstChild.Value);
                            if (tzone != null)
                            {
                                m_timeZoneBiasMinutes = tzone.Bias;
                            }
                        }
                        else if ("UploadControl" == itemNode.Name)
                        {
                            m_uploadControl = readControl(itemNode.ChildNodes, true);
                        }
                        else if ("MeasurementControl" == itemNode.Name)
                        {
                            m_measurementControl = readControl(itemNode.ChildNodes, false);
                        }
                        else if ("ResendFrom" == itemNode.Name)
                        {
                            // Parsed in UTC mode and stored as DateTime ticks; the value stays 0
                            // if the element is absent.
                            m_resendFrom = XmlConvert.ToDateTime(itemNode.FirstChild.Value, XmlDateTimeSerializationMode.Utc).Ticks;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Swallowing the exception keeps construction from failing, and anything parsed
                // before the error is kept.
                FileLog.WriteLine(this, FileLog.Category.E, e.Message);
            }
        }

        private BitArray readControl(XmlNodeList typeNodes, bool upload)
        {
            // The upload list reads the send attribute and the measurement list reads the measure
            // attribute, so one element format serves both.
            string synonym = upload ? "send" : "measure";
            // The entries set below are defaults that a document can add to but never clear,
            // because a false value leaves an entry unchanged.
            bool[] settings = new bool[128 /*multiple of 32 or 64 */];//Initialized to all false
            //Set some not provided
            settings[29/*()*/] = true;
            settings[0/*none*/] = true;
            if(!upload)////Device Sanity
            {
                settings[8/*A*/] = true;
                settings[38/*Slow*/] = true;
                settings[9/*C*/] = true;
                settings[39/*Fast*/] = true;
                settings[19/*Z*/] = true;
                settings[49/*Impulse*/] = true;
            }
            try
            {
                foreach (XmlNode typeNode in typeNodes)
                {
                    if (typeNode.Name == "type")
                    {
                        // MAX_TYPE marks that no valid id has been seen.
                        EnmNoiseTypes type = EnmNoiseTypes.MAX_TYPE;
                        bool s = false;
                        // Counts down once for id and once for the synonym, and the entry applies
                        // only when both were seen. For example, <type id="5" send="true"/> in an
                        // upload list sets index 5. The same element in a measurement list has no
                        // measure attribute, so it is skipped.
                        int undef = 2;
                        foreach (XmlNode attrNode in typeNode.Attributes)
                        {
                            if (attrNode.Name == "id")
                            {
                                int integer = int.Parse(attrNode.InnerText);
                                if (!Enum.IsDefined(typeof(EnmNoiseTypes), integer))
                                {
                                    FileLog.WriteLine(this, "Undefined control type " + integer);
                                    // An undefined id discards the whole list, so every lookup
                                    // against it answers false.
                                    return null;
                                }
                                type = (EnmNoiseTypes)integer;
                                --undef;
                            }
                            else if (attrNode.Name == synonym)//==upload?send:measure
                            {
                                s = bool.Parse(attrNode.InnerText);
                                --undef;
                            }
                        }
                        if (type != EnmNoiseTypes.MAX_TYPE && undef == 0)
                        {
                            if (s)
                            {
                                settings[(int)type] = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FileLog.WriteLine(this, e.Message);
                // Any parse error also yields null. This includes an enum-defined id of 128 or
                // more, which overruns the array.
                return null;
            }

            return new BitArray(settings);
        }

        public bool GetUploadStatus(EnmNoiseTypes ent)
        {
            // The list is null when its element was missing or rejected; in that case every type
            // reads as off.
            if (m_uploadControl == null)
            {
                return false;
            }
            return m_uploadControl.Get((int)ent);
        }

        public bool GetMeasurementStatus(EnmNoiseTypes ent)
        {
            if (m_measurementControl == null)
            {
                return false;
            }
            return m_measurementControl.Get((int)ent);
        }

        /// <summary>
        /// These return the stored BitArray itself, which may be null.
        /// </summary>
        public BitArray UploadTypes { get { return m_uploadControl; } }
        public BitArray MeasurementTypes { get { return m_measurementControl; } }
        public int TimeZoneBiasMinutes { get { return m_timeZoneBiasMinutes; } }
        public long ResendFrom { get { return m_resendFrom; } }
    }
}
