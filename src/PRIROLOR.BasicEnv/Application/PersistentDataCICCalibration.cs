/*
 * Holds the values of one CIC calibration (a reference time and level, a measurement time and
 * level, background levels before and after, a generator level, the resulting CIC level, its
 * deviation from the reference and a status) and moves them to and from XML. An object is built in
 * one of three ways: from explicit values, from a calibration history with unset defaults, or by
 * reading elements from a BKXmlTextReader. BKXmlSerialize writes the values back in the element
 * names that reader constructor matches, followed by any unrecognised elements it kept in an
 * XmlStorage. Property setters report changes through OnChanged, which forwards them to the
 * PersistentData of calibrationHistory together with userObject. IsValid turns false when a value
 * in the read XML could not be turned into its field.
 */
using System;
using System.Xml;
using System.Globalization;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Persistent data of a CIC calibration.
    /// It also contains static properties for getting default persistent data
    /// </summary>
    public class PersistentDataCICCalibration : IBKXmlSerializable, IPersistentDataCICCalibration
    {
        #region General

        // BKXmlSerializable current version
        private const int version = 1;

        // Storage for user specific defined object
        // We use this because of the app-pers data will sometimes need to be connected to a specific context defined by the user
        //     e.g. we need to be able to handle multiple changed-event while userobject is a datalogging window
        //          that way we can see which window has been changed
        private object userObject = null;

        /// <summary>
        /// Owner of this calibration; OnChanged reaches listeners only through
        /// calibrationHistory.PersistentData, so a property setter that raises a change needs this
        /// reference to be non-null.
        /// </summary>
        internal PersistentDataCalibrationHistory calibrationHistory;

        /// <summary>
        /// Reference time; the constructors use new DateTimeZone(DateTime.MinValue) to mean "not
        /// set", the same value CICDefaultReferenceTimeZone returns.
        /// </summary>
        private DateTimeZone cicReferenceTimeZone;
        /// <summary>
        /// Reference level; Double.MinValue marks "not set" here and in the other level fields, the
        /// same value CICDefaultReferenceLevel returns.
        /// </summary>
        private double cicReferenceLevel;
        private DateTimeZone cicTimeZone;
        private double cicMeasLevel;
        private double backgroundLevelBefore;
        private double backgroundLevelAfter;
        private double generatorLevel;
        private double cicLevel;
        /// <summary>
        /// Written as the enum's name and read back by matching that exact text, so renaming a
        /// CICStatusInformation member changes what older files can restore.
        /// </summary>
        private CICStatusInformation cicStatus;
        private double cicDeviationFromRef;
        /// <summary>
        /// Created lazily when the reader constructor meets an element it does not recognise; it
        /// stays null otherwise, and BKXmlSerialize writes its content only when it exists.
        /// </summary>
        private XmlStorage xmlStorage;

        /// <summary>
        /// Starts true and is set to false only by the reader constructor, so objects built from
        /// values or defaults always report valid.
        /// </summary>
        private bool isValid = true;

        /// <summary>
        /// Contructor to be used by the ApplicationDataCICCalibration class.
        /// </summary>
        internal PersistentDataCICCalibration(
            DateTimeZone cicReferenceTimeZone, double cicReferenceLevel, 
            double backGroundLevelBefore, double cicMeasLevel, double backGroundLevelAfter, double generatorLevel,
            DateTimeZone cicTimeZone, double cicLevel, double deviationFromRef, CICStatusInformation cicStatus
            )
        {          
            // The history stays null for objects built this way, so OnChanged cannot reach
            // listeners until some other code supplies one.
            this.calibrationHistory = null;

            // Stores the object returned by Clone, not the argument itself; the cast assumes Clone
            // returns a DateTimeZone and a null argument throws here.
            this.cicReferenceTimeZone = (DateTimeZone)cicReferenceTimeZone.Clone();
            this.cicReferenceLevel  = cicReferenceLevel;
            this.backgroundLevelBefore = backGroundLevelBefore;
            this.backgroundLevelAfter = backGroundLevelAfter;
            this.generatorLevel = generatorLevel;
            this.cicMeasLevel = cicMeasLevel;
            // Handled like the reference time zone above, storing the Clone result rather than the
            // passed object.
            this.cicTimeZone = (DateTimeZone)cicTimeZone.Clone();
            this.cicLevel = cicLevel;                      
            this.cicDeviationFromRef = deviationFromRef;
            this.cicStatus = cicStatus;
        }

        /// <summary>
        /// Constructor to be used by the ApplicationData... class when assigning a new PerssitentData... object
        /// </summary>
        internal PersistentDataCICCalibration(PersistentDataCalibrationHistory calibrationHistory)
        {
            // Unlike the reader constructor, this one does not assign cicStatus or
            // cicDeviationFromRef, so they keep their CLR defaults (the zero value of the enum and
            // 0.0).
            this.calibrationHistory = calibrationHistory;

            // Set default values
            cicReferenceTimeZone = new DateTimeZone(DateTime.MinValue);
            // Double.MinValue is the "no value yet" marker shared by every level field.
            cicReferenceLevel  = Double.MinValue;
            backgroundLevelBefore = Double.MinValue;
            backgroundLevelAfter = Double.MinValue;
            generatorLevel = Double.MinValue;
            cicMeasLevel = Double.MinValue;                  
            cicTimeZone = new DateTimeZone(DateTime.MinValue);
            cicLevel = Double.MinValue;     
        }    

        /// <summary>
        /// Helper function. All the OnChangeds going out of this file pass through here
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="changedObject"></param>
        /// <param name="eventType"></param>
        /// <param name="userObject"></param>
        private void OnChanged(PersistentDataObjectType objectType, object changedObject, object eventType, object userObject)
        {
            ((PersistentData)calibrationHistory.PersistentData).OnChanged(objectType, changedObject, eventType, null, userObject);
        }

        /// <summary>
        /// Constructor to be used when reading the data from disk
        /// </summary>
        /// <param name="calibrationHistory"></param>
        /// <param name="reader"></param>
        internal PersistentDataCICCalibration(PersistentDataCalibrationHistory calibrationHistory, BKXmlTextReader reader)
        {                                
            // Stays null unless an unrecognised element turns up, which keeps BKXmlSerialize from
            // writing an empty extra block.
            this.xmlStorage = null;          
                    
            // Set all default property values (e.g. if they are undefined in on load)             
            cicReferenceTimeZone = new DateTimeZone(DateTime.MinValue);
            // These defaults survive for any element that is missing, empty (self-closing) or
            // fails to parse, so a partial file still yields a usable object.
            cicReferenceLevel  = Double.MinValue;          
            cicTimeZone = new DateTimeZone(DateTime.MinValue);
            cicMeasLevel = Double.MinValue;    
            backgroundLevelBefore = Double.MinValue;
            backgroundLevelAfter  = Double.MinValue;
            generatorLevel = Double.MinValue;

            cicLevel     = Double.MinValue;     
            // A CICStatus element whose text matches no known name leaves this Success default in
            // place without clearing isValid.
            cicStatus = CICStatusInformation.Success;
            // Unlike the history constructor, the deviation defaults to Double.MinValue here.
            cicDeviationFromRef = Double.MinValue;
 
            this.calibrationHistory = calibrationHistory;
            string strVal;
            // Counts open elements, starting at 1 for the element that encloses this calibration;
            // the reader is expected to sit just inside it, and the loop stops once that element's
            // end tag has brought the count to 0.
            int readLevel = 1;
                        
            // Example for <CICLevel>1.5</CICLevel>: the start tag raises readLevel from 1 to 2,
            // the case reads the text and parses 1.5, the next Read lands on the end tag and drops
            // it back to 1, and the enclosing end tag then drops it to 0 and ends the loop.
            while(readLevel > 0 && reader.Read())
            {             
                switch (reader.NodeType)
                {                    
                    case XmlNodeType.Element:                                               
                        // Self-closing elements such as <CICLevel/> are skipped without touching
                        // readLevel, because they produce no separate end tag to balance the
                        // count.
                        if (!reader.IsEmptyElement)
                        {
                            readLevel++;
                            string elementName = reader.Name;
                            switch (elementName)
                            {
                                // Moves onto the text child; the number is read but not checked
                                // against the version constant.
                                case "Version":                                  
                                    reader.Read();         
                                    if (reader.NodeType == XmlNodeType.Text)
                                    {
                                        strVal = reader.Value;
                                    }
                                    break;

                                // DateTimeZone reads the nested DateTime/Value/ticks,
                                // TimeZoneIndex and UseDST content that BKXmlSerialize writes.
                                case "CICReferenceTimeZone":
                                    try
                                    {
                                        this.cicReferenceTimeZone = new DateTimeZone(reader);
                                        // After DateTimeZone has consumed its content, one more
                                        // Read is expected to land on this element's end tag,
                                        // which the check after the switch then counts.
                                        reader.Read(); // it must be a empty end element
                                    }
                                    catch (System.Exception ex){
                                        // On failure the field keeps its MinValue default and
                                        // reading continues with the next node.
                                        isValid = false;
                                    }
                                    break;

                                case "CICReferenceLevel":
                                    // Moves from the start tag to its content, which is text for a
                                    // normal value.
                                    reader.Read();         
                                    // For <CICReferenceLevel></CICReferenceLevel> this Read
                                    // already lands on the end tag, so the case stops here and the
                                    // check after the switch balances readLevel.
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }

                                    strVal = reader.Value;

                                    try {
                                        // The invariant culture matches the writer's ToString("R",
                                        // CultureInfo.InvariantCulture), so a value written on one
                                        // machine parses the same way under any regional settings.
                                        cicReferenceLevel = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        // A malformed number keeps the MinValue default, clears
                                        // isValid, and lets the remaining elements still load.
                                        isValid = false;
                                    }
                                    break;

                                case "CICTimeZone":
                                    try{
                                        // Read the same way as CICReferenceTimeZone, including the
                                        // extra Read onto the end tag.
                                        this.cicTimeZone = new DateTimeZone(reader);
                                        reader.Read(); // it must be a empty end element
                                    }
                                    catch (System.Exception ex){
                                        isValid = false;
                                    }
                                    break;

                                case "CICMeasLevel":
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;
                                    try {
                                        // Parsed with the invariant culture, like the other
                                        // levels, to match the writer.
                                        cicMeasLevel = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        isValid = false;
                                    }
                                    break;

                                case "CICStatus":
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;          
                                    // Comparisons are exact and case-sensitive against the names
                                    // that cicStatus.ToString() produces in BKXmlSerialize.
                                    if (strVal == "Success")
                                    {
                                        cicStatus = CICStatusInformation.Success;
                                    }
                                    else if (strVal == "BackgroundNoiseTooHigh")
                                    {
                                        cicStatus = CICStatusInformation.BackgroundNoiseTooHigh;
                                    }
                                    else if (strVal == "DeviationFromReference")
                                    {
                                        cicStatus = CICStatusInformation.DeviationFromReference;
                                    }
                                    else if (strVal == "DeviationFromReferenceTolerance")
                                    {
                                        cicStatus = CICStatusInformation.DeviationFromReferenceTolerance;
                                    }
                                    else if (strVal == "Undefined")
                                    {
                                        cicStatus = CICStatusInformation.Undefined;
                                    }
                                    else if (strVal == "ReferenceUndefined")
                                    {
                                        cicStatus = CICStatusInformation.ReferenceUndefined;
                                    }
                                    break;

                                case "CICDeviationFromRef":
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;
                                    try {
                                        // Parsed like the levels; a failure leaves the
                                        // Double.MinValue default assigned above.
                                        cicDeviationFromRef = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        isValid = false;
                                    }
                                    break;

                                case "CICBackgroundLevelAfter":
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;
                                    try {
                                        // Reading does not depend on element order: the writer
                                        // puts the before level ahead of the after level, but each
                                        // case matches by name.
                                        backgroundLevelAfter = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        isValid = false;
                                    }
                                    break;

                                case "CICGeneratorLevel":
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;
                                    try {
                                        generatorLevel = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        isValid = false;
                                    }
                                    break;

                                case "CICBackgroundLevelBefore":
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;
                                    try {
                                        backgroundLevelBefore = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        isValid = false;
                                    }
                                    break;

                                case "CICLevel":                                    
                                    reader.Read();         
                                    if (reader.NodeType != XmlNodeType.Text)
                                    {
                                        break;
                                    }
                                    strVal = reader.Value;
                                    try {
                                        // Parsed like the other levels; a failure clears isValid
                                        // and keeps the default.
                                        cicLevel = Double.Parse(strVal, CultureInfo.InvariantCulture);
                                    }
                                    catch(System.Exception ex) {
                                        isValid = false;
                                    }                                    
                                    break;

                                default:
                                    // store the extra element in the extra data block
                                    if (xmlStorage == null)
                                        xmlStorage = new XmlStorage();
                                    // XmlStorage.Read receives the element name and the reader, so
                                    // the unrecognised element is kept and written again by
                                    // BKXmlSerialize instead of being lost on the next save.
                                    xmlStorage.Read(elementName, reader);                                   
                                    break;
                            }

                            // Balances the increment above when a case already moved the reader
                            // onto this element's end tag; when the reader still sits on text, the
                            // next loop Read reaches the end tag and the outer EndElement case
                            // decrements instead.
                            if (reader.NodeType == XmlNodeType.EndElement)
                                readLevel--;
                        }
                        break;                

                    case XmlNodeType.EndElement:
                        // Reached for end tags the inner switch did not consume, including the
                        // enclosing element's end tag that brings readLevel to 0.
                        readLevel--;
                        break;
                }
            }
        }

        #endregion General

        #region Serializations

        /// <summary>
        /// Serialize the PersistentDataCICCalibration to the calibrationHistory file
        /// </summary>
        public void BKXmlSerialize(XmlTextWriter writer)
        {
            // Writes only the child elements; the caller owns the enclosing element that the
            // reader constructor later counts as readLevel 1.
            writer.WriteStartElement("Version");
            writer.WriteString(version.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("CICReferenceTimeZone");
            // The time is stored as raw ticks under DateTime/Value/ticks/Int64, with TimeZoneIndex
            // and UseDST beside it, which is the layout DateTimeZone(reader) reads.
            writer.WriteStartElement("DateTime");
            writer.WriteStartElement("Value");
            writer.WriteStartElement("ticks");
            BKXmlSerializationUtil.WriteElement(writer, "Int64", this.cicReferenceTimeZone.DateTime.Ticks);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            BKXmlSerializationUtil.WriteElement(writer, "TimeZoneIndex", this.cicReferenceTimeZone.TimeZone.Index);
            BKXmlSerializationUtil.WriteElement(writer, "UseDST", this.cicReferenceTimeZone.UseDaylightSaving);            
            writer.WriteEndElement();

            writer.WriteStartElement("CICReferenceLevel");
            // The "R" round-trip format with the invariant culture keeps enough digits for
            // Double.Parse to restore the same double, including the Double.MinValue "not set"
            // marker.
            writer.WriteString(this.cicReferenceLevel.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICTimeZone");
            writer.WriteStartElement("DateTime");
            writer.WriteStartElement("Value");
            writer.WriteStartElement("ticks");
            BKXmlSerializationUtil.WriteElement(writer, "Int64", this.cicTimeZone.DateTime.Ticks);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            BKXmlSerializationUtil.WriteElement(writer, "TimeZoneIndex", this.cicTimeZone.TimeZone.Index);
            BKXmlSerializationUtil.WriteElement(writer, "UseDST", this.cicTimeZone.UseDaylightSaving);
            writer.WriteEndElement();

            writer.WriteStartElement("CICMeasLevel");
            writer.WriteString(this.cicMeasLevel.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICBackgroundLevelBefore");            
            writer.WriteString(this.backgroundLevelBefore.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICBackgroundLevelAfter");            
            writer.WriteString(this.backgroundLevelAfter.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICGeneratorLevel");
            writer.WriteString(this.generatorLevel.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICLevel");
            writer.WriteString(this.cicLevel.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICDeviationFromRef");
            writer.WriteString(this.cicDeviationFromRef.ToString("R", CultureInfo.InvariantCulture));
            writer.WriteEndElement();

            writer.WriteStartElement("CICStatus");
            // The enum name written here must match one of the strings compared in the reader
            // constructor, or the status falls back to Success on load.
            writer.WriteString(this.cicStatus.ToString());            
            writer.WriteEndElement();

            // Write the extra data stored in the XmlStorage
            if (this.xmlStorage != null)
                this.xmlStorage.Write(writer);            
        }

        #endregion Serializations

        #region IPersistentDataCICCalibration Members

        /// <summary>
        /// Makes a default date time zone
        /// </summary>
        public static DateTimeZone CICDefaultReferenceTimeZone
        {
            // Returns a new object on every call, so callers can change the result without
            // affecting other users or this class.
            get
            {                
                return new DateTimeZone(DateTime.MinValue);
            }
        }

        /// <summary>
        /// Makes a default reference level
        /// </summary>
        public static Double CICDefaultReferenceLevel
        {
            get
            {
                // The same marker the constructors put in every level field, so comparing a level
                // with this value tells whether it was ever set.
                return Double.MinValue;
            }
        }

        /// <summary>
        /// CICReferenceTimeZone property.
        /// <para>Type : DateTimeZone</para>
        /// </summary>
        public DateTimeZone CICReferenceTimeZone
        {
            get { return this.cicReferenceTimeZone; }
            set 
            {
                // Wraps the argument in a new DateTimeZone rather than storing it; no equality
                // check is made, so every assignment raises a Changed event even when the time is
                // the same.
                this.cicReferenceTimeZone = new DateTimeZone(value);              
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// CICStatus property.
        /// <para>Type : CICStatusInformation</para>
        /// </summary>
        public CICStatusInformation CICStatus
        {
            get { return this.cicStatus; }
            set 
            {                
                // Assigning the current status returns early, so listeners see a Changed event
                // only for a real change.
                if (this.cicStatus == value)
                {
                    return;
                }
                this.cicStatus = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// CICReferenceLevel property.
        /// <para>Type : Double</para>
        /// </summary>
        public Double CICReferenceLevel
        {
            get { return this.cicReferenceLevel; }
            set 
            {
                // Uses double equality, so setting the same number raises no event, while NaN
                // never equals itself and raises one on each assignment.
                if (this.cicReferenceLevel == value)
                {
                    return;
                }
                this.cicReferenceLevel = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// DeviationFromReference property
        /// <para>Type: Double</para>
        /// 
        /// </summary>
        public Double DeviationFromReference
        {
            get { return this.cicDeviationFromRef;}
            set {
                // Same early return as the other double setters; the event type and object type
                // are the same for every property, so listeners cannot tell from them which value
                // changed.
                if (this.cicDeviationFromRef == value)
                {
                    return;
                }
                this.cicDeviationFromRef = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);
            }

        }

        /// <summary>
        /// CICMeasLevel property.
        /// <para>Type : Double</para>
        /// </summary>
        public Double CICMeasLevel
        {
            get { return this.cicMeasLevel; }
            set 
            {
                if (this.cicMeasLevel == value)
                {
                    return;
                }
                this.cicMeasLevel = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// CICTimeZone property.
        /// <para>Type : DateTimeZone</para>
        /// </summary>
        public DateTimeZone CICTimeZone
        {
            get { return this.cicTimeZone; }
            set 
            {
                // Like CICReferenceTimeZone, this always raises Changed, with no comparison to the
                // old value.
                this.cicTimeZone = new DateTimeZone(value);              
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }
        /// <summary>
        /// BackGroundLevelBefore property.
        /// <para>Type : Double</para>
        /// </summary>
        public Double BackgroundLevelBefore
        {
            get { return this.backgroundLevelBefore; }
            set 
            {
                // Unchanged values return early; otherwise the new value is stored before
                // OnChanged runs, so listeners read the updated field.
                if (value == this.backgroundLevelBefore)
                {
                    return;
                }
                this.backgroundLevelBefore = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }


        /// <summary>
        /// BackGroundLevelAfter property.
        /// <para>Type : Double</para>
        /// </summary>
        public Double BackgroundLevelAfter
        {
            get { return this.backgroundLevelAfter; }
            set 
            {
                // Same pattern as BackgroundLevelBefore: store first, then notify.
                if (value == this.backgroundLevelAfter)
                {
                    return;
                }
                this.backgroundLevelAfter = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// GeneratorLevel property.
        /// <para>Type : Double</para>
        /// </summary>
        public Double GeneratorLevel
        {
            get { return this.generatorLevel; }
            set 
            {
                // Same pattern: equal values return early, new values are stored before notifying.
                if (value == this.generatorLevel)
                {
                    return;
                }
                this.generatorLevel = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// CICLevel property.
        /// <para>Type : Double</para>
        /// </summary>
        public Double CICLevel
        {
            get { return this.cicLevel; }
            set 
            {
                // Same pattern: equal values return early, new values are stored before notifying.
                if (value == this.cicLevel)
                {
                    return;
                }
                this.cicLevel = value;
                // Notify registered listeners
                OnChanged(PersistentDataObjectType.CICCalibration, this, PersistentDataCICEventType.Changed, userObject);                
            }
        }

        /// <summary>
        /// UserObject property.
        /// <para>Type : Object</para>
        /// </summary>
        public Object UserObject
        {
            get { return userObject; }
            // Changing the user object raises no event; the new value is passed along with every
            // later change notification so listeners can tell which context the change belongs to.
            set { userObject = value; }
        }

        /// <summary>
        /// IsValid property
        /// <para></para>Returns false if a value in the file could not be read
        /// </summary>
        public bool IsValid
        {
            // Reflects only problems found while reading from XML; setting properties afterwards
            // never clears or sets it.
            get { return isValid; }
        }
        #endregion
    }

}
