/*
 * Holds one measurement setup as public fields: calibration times, summer time range,
 * short-interval statistics, weighting and bandwidth choices, event trigger levels, and sound
 * recording and report options. The constructor fills working defaults. ParseSetupNode then
 * overwrites fields from one XML element per call, chosen by the element's name. The caller passes
 * the same eventLevelIndex by reference across calls, so event-level elements fill eventLevels in
 * document order. Update copies the settings from another instance, and any parse error is
 * rethrown with the element name attached.
 */
using System;
using System.Xml;
using System.Globalization;
using PRIROLOR.BasicEnv.Application;
using NMTStreamer;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
        [System.CLSCompliant(false)]
	public class SetupInfo
	{
		// Time
		public DateTime timeStart;
		public DateTime timeEnd;
		/// <summary>
		/// noCicTimes is kept equal to the length of cicTimes by the constructor, ParseSetupNode
		/// and Update.
		/// </summary>
		public TimeSpan[] cicTimes;
		public int noCicTimes;
		public DateTime summerTimeFrom;
		public DateTime summerTimeTo;
		public short variableMinuteDataDuration;
		/// <summary>
		/// Always five entries. The methods of this class overwrite only the elements and never
		/// replace the array.
		/// </summary>
		public float[] variableMinuteDataLnPercentages = new float[5];

    // Detector
		public TimeWeight timeWeight;

    // Hardware wideband
		public FreqWeight freqWeight;
		public FreqWeight freqWeight2;
    /// <summary>
    /// Set together with freqWeight by the main weighting-filter element, never on its own during
    /// parsing.
    /// </summary>
    public BroadBandFreqWeight broadBandFreqWeight;

    // Hardware narrowband
		public FreqWeight peakFreqWeight;
		public CpbBandwidth cpbBandwidth;

    // Event Levels
		public int noEventLevels;
		/// <summary>
		/// Fixed room for 24 event levels; Update keeps at least that room, or more when the
		/// copied setup uses more levels.
		/// </summary>
		public EventLevels[] eventLevels = new EventLevels[24];

    // Sound Recording
		public bool microphone;
		public MicrophoneType microphoneType;
		public string microphoneSerialNumber;
		public int shortRecordingLength;
		public int eventRecordingLength;
		public NMTSoundRecordingQuality recordingQuality;
		public NMTSoundRecordingMode recordingMode;
		public SoundField soundField;
		public WindScreenCorrection windscreenCorrection;
		public int peakRecordingLevel;
		
    // Measurement Control
		public int weatherInterval;
		public bool completeEventSpectra;
		public bool halfSecond;
		public EnmNoiseTypes noiseEventReportType;
		public string timeZone;  
		public bool actuator;
    public bool indicateCalibration;
    public bool eventMaxWindSpeed;
    public EnmNoiseTypes shortReportType;
    public EnmNoiseTypes oneHourReportType;
    
		public SetupInfo()
		{
			timeStart = new DateTime(0);
			timeEnd = new DateTime( 0);
			cicTimes = new TimeSpan[4];
			cicTimes[0] = new TimeSpan( 0,0,0);
			cicTimes[1] = new TimeSpan( 4,0,0);
			cicTimes[2] = new TimeSpan( 14,0,0);
			cicTimes[3] = new TimeSpan( 20,0,0);
			noCicTimes = 4;

			variableMinuteDataDuration = 180;
			variableMinuteDataLnPercentages[0] = 1;
			variableMinuteDataLnPercentages[1] = 10;
			variableMinuteDataLnPercentages[2] = 50;
			variableMinuteDataLnPercentages[3] = 90;
			variableMinuteDataLnPercentages[4] = 99;

      broadBandFreqWeight = BroadBandFreqWeight.AC;
      freqWeight = FreqWeight.A;
      freqWeight2 = FreqWeight.NoFreqWeight;
      peakFreqWeight = FreqWeight.C;
			cpbBandwidth = CpbBandwidth.ThirdOctaves;
			timeWeight = TimeWeight.Fast;

			// One level is active by default: from 11:00 with setl 80, minimum 5, maximum 50 and
			// end 1 on Leq. The other 23 slots keep default values and lie beyond noEventLevels.
			eventLevels[0].hourFrom = new TimeSpan( 11,0,0);
			noEventLevels = 1;
			eventLevels[0].setl = 80;
			eventLevels[0].minDuration = 5;
			eventLevels[0].maxDuration = 50;
			eventLevels[0].endDuration = 1;
      eventLevels[0].triggerType = EventTriggerType.Leq;
      
			// The type, sound field and windscreen defaults below stay in effect if a correction
			// element later uses a code that is not listed.
			microphone = false;
			microphoneType = MicrophoneType.M4189;
			microphoneSerialNumber = "1234567";

			soundField = SoundField.FreeField;
			windscreenCorrection = WindScreenCorrection.NoCorrection;
			peakRecordingLevel = 70;

			recordingMode = NMTSoundRecordingMode.ShortReport;
			recordingQuality = NMTSoundRecordingQuality.Analysis;
			shortRecordingLength = 10;
			eventRecordingLength = 10;

			completeEventSpectra = true;
      halfSecond = true;
      noiseEventReportType = EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_SWP27_TYPE;
			actuator = false;
      indicateCalibration = false;
      eventMaxWindSpeed = false;
      shortReportType = EnmNoiseTypes.SHORT_REPORT_TYPE;
      oneHourReportType = EnmNoiseTypes.ONE_HOUR_REPORT_TYPE;
    }

		/// <summary>
		/// eventLevelIndex must start at 0 for a fresh document and be passed as the same variable
		/// to every call; only event-level elements advance it. Element names that match nothing
		/// are ignored. A missing child or text node, or text that does not parse, throws, and the
		/// catch below wraps it.
		/// </summary>
		public void ParseSetupNode(XmlNode node,ref int eventLevelIndex)
		{
      try
      {
        if (XmlConstants.ELEMENT_INDICATION_OF_CALIBRATION == node.Name)
        {
          indicateCalibration = bool.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_TIMEZONE == node.Name)
        {
          timeZone = node.FirstChild.Value;
        }
        else if (XmlConstants.ELEMENT_ACTUATOR == node.Name)
        {
          actuator = bool.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_SUMMERTIME == node.Name)
        {
          // Needs two children, start then end, each with a text node. DateTime.Parse uses the
          // current culture, unlike the percentages below.
          summerTimeFrom = DateTime.Parse(node.ChildNodes[0].FirstChild.Value);
          summerTimeTo = DateTime.Parse(node.ChildNodes[1].FirstChild.Value);
          // The stored end is one hour before the text; for example, a 03:00 end is stored as
          // 02:00.
          summerTimeTo -= new TimeSpan(1, 0, 0);
        }
        else if (XmlConstants.ELEMENT_CALIBRATION == node.Name)
        {
          // The child count replaces the whole array, so zero children leave an empty array and
          // noCicTimes at 0.
          noCicTimes = node.ChildNodes.Count;
          cicTimes = new TimeSpan[noCicTimes];
          for (int i = 0; i < noCicTimes; i++)
          {
            cicTimes[i] = TimeSpan.Parse(node.ChildNodes[i].FirstChild.Value);
          }
        }
        else if (XmlConstants.ELEMENT_SHORT == node.Name)
        {
          // Six children in fixed order: the duration, then the five percentages. The percentages
          // use the invariant culture, so a dot is the decimal separator whatever the machine's
          // culture.
          variableMinuteDataDuration = short.Parse(node.ChildNodes[0].FirstChild.Value);
          variableMinuteDataLnPercentages[0] = float.Parse(node.ChildNodes[1].FirstChild.Value,
            CultureInfo.InvariantCulture);
          variableMinuteDataLnPercentages[1] = float.Parse(node.ChildNodes[2].FirstChild.Value,
            CultureInfo.InvariantCulture);
          variableMinuteDataLnPercentages[2] = float.Parse(node.ChildNodes[3].FirstChild.Value,
            CultureInfo.InvariantCulture);
          variableMinuteDataLnPercentages[3] = float.Parse(node.ChildNodes[4].FirstChild.Value,
            CultureInfo.InvariantCulture);
          variableMinuteDataLnPercentages[4] = float.Parse(node.ChildNodes[5].FirstChild.Value,
            CultureInfo.InvariantCulture);
        }
        else if (XmlConstants.ELEMENT_DETECTOR == node.Name)
        {
          // Text that is not recognised falls back to Fast, the same as the constructor default.
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_FAST:
              timeWeight = TimeWeight.Fast;
              break;
            case XmlConstants.VALUE_SLOW:
              timeWeight = TimeWeight.Slow;
              break;
            case XmlConstants.VALUE_IMPULSE:
              timeWeight = TimeWeight.Impulse;
              break;
            default:
              timeWeight = TimeWeight.Fast;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_WEIGHTING_FILTER == node.Name)
        {
          // Each main weighting also picks the broadband pair: A gives AC, B gives BC, C gives CZ,
          // and Z gives AC. Text that is not recognised sets A with AC.
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_A:
              freqWeight = FreqWeight.A;
              broadBandFreqWeight = BroadBandFreqWeight.AC;
              break;
            case XmlConstants.VALUE_B:
              freqWeight = FreqWeight.B;
              broadBandFreqWeight = BroadBandFreqWeight.BC;
              break;
            case XmlConstants.VALUE_C:
              freqWeight = FreqWeight.C;
              broadBandFreqWeight = BroadBandFreqWeight.CZ;
              break;
            case XmlConstants.VALUE_Z:
              freqWeight = FreqWeight.Z;
              broadBandFreqWeight = BroadBandFreqWeight.AC;
              break;
            default:
              freqWeight = FreqWeight.A;
              broadBandFreqWeight = BroadBandFreqWeight.AC;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_WEIGHTING_FILTER2 == node.Name)
        {
          // Text that is not recognised sets A, not the constructor default of NoFreqWeight.
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_A:
              freqWeight2 = FreqWeight.A;
              break;
            case XmlConstants.VALUE_B:
              freqWeight2 = FreqWeight.B;
              break;
            case XmlConstants.VALUE_C:
              freqWeight2 = FreqWeight.C;
              break;
            case XmlConstants.VALUE_Z:
              freqWeight2 = FreqWeight.Z;
              break;
            default:
              freqWeight2 = FreqWeight.A;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_PEAK_WEIGHTING_FILTER == node.Name)
        {
          // Text that is not recognised sets A, although the constructor default is C.
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_A:
              peakFreqWeight = FreqWeight.A;
              break;
            case XmlConstants.VALUE_B:
              peakFreqWeight = FreqWeight.B;
              break;
            case XmlConstants.VALUE_C:
              peakFreqWeight = FreqWeight.C;
              break;
            case XmlConstants.VALUE_Z:
              peakFreqWeight = FreqWeight.Z;
              break;
            default:
              peakFreqWeight = FreqWeight.A;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_EVENT_LEVEL == node.Name)
        {
          // Fills the slot at eventLevelIndex. The first attribute is the start hour, and children
          // 0 to 4 are setl, minimum, maximum, end duration and trigger type. An index past the
          // array length throws, which is 24 unless Update enlarged it, and the catch wraps the
          // error.
          eventLevels[eventLevelIndex].hourFrom = new TimeSpan(int.Parse(node.Attributes[0].Value), 0, 0);
          eventLevels[eventLevelIndex].setl = short.Parse(node.ChildNodes[0].FirstChild.Value);
          eventLevels[eventLevelIndex].minDuration = short.Parse(node.ChildNodes[1].FirstChild.Value);
          // Capped at 180, so 240 is stored as 180. No lower bound is applied.
          eventLevels[eventLevelIndex].maxDuration =
            Math.Min(short.Parse(node.ChildNodes[2].FirstChild.Value), (short)180);
          eventLevels[eventLevelIndex].endDuration = short.Parse(node.ChildNodes[3].FirstChild.Value);
          // Trigger text that is not recognised leaves the slot's earlier triggerType in place.
          switch (node.ChildNodes[4].FirstChild.Value)
          {
            case XmlConstants.VALUE_SPL:
              eventLevels[eventLevelIndex].triggerType = EventTriggerType.Spl;
              break;
            case XmlConstants.VALUE_LEQ:
              eventLevels[eventLevelIndex].triggerType = EventTriggerType.Leq;
              break;
            case XmlConstants.VALUE_SPL2:
              eventLevels[eventLevelIndex].triggerType = EventTriggerType.Spl2;
              break;
            case XmlConstants.VALUE_LEQ2:
              eventLevels[eventLevelIndex].triggerType = EventTriggerType.Leq2;
              break;
          }
          // noEventLevels follows the index, so it counts the event-level elements parsed since
          // the caller last reset the index. Starting again at 0 overwrites the slots from the
          // first one.
          eventLevelIndex++;
          noEventLevels = eventLevelIndex;
        }
        else if (XmlConstants.ELEMENT_CORRECTION == node.Name)
        {
          // Any correction element turns the microphone on first. Only code 0 turns it off again.
          // Codes not listed leave it on with type, sound field and windscreen unchanged.
          microphone = true;
          switch (node.FirstChild.Value)
          {
            case "0":	// OFF
              microphone = false;
              break;
            case "2": // 2638_0L08 + 1_2 INCH
              microphoneType = MicrophoneType.M4189;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.UA1404;
              break;
            case "3": // 4165 PWR_POL + 1_2 INCH
              microphoneType = MicrophoneType.M4189;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.NoCorrection;
              break;
            case "5":	// 4189-0L06 + 1_2 INCH
              microphoneType = MicrophoneType.M4189;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.UA0237;
              break;
            case "6":	// RANDOM + 1_2 INCH UA_1439
              microphoneType = MicrophoneType.M4189;
              soundField = SoundField.DifuseField;
              windscreenCorrection = WindScreenCorrection.NoCorrection;
              break;
            case "8":	// DIFFUSE + 1_2 INCH UA_1440
              microphoneType = MicrophoneType.M4189;
              soundField = SoundField.DifuseField;
              windscreenCorrection = WindScreenCorrection.UA0237;
              break;
            case "9":	// 4179_0L08 + 1_4 INCH
              microphoneType = MicrophoneType.M4939;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.NoCorrection;
              break;
            case "10":	// 4180_0L05 + 1_4 INCH WS	
              microphoneType = MicrophoneType.M4939;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.NoCorrection;
              break;
            case "11":	// DIFFUSE + 1_4_INCH	
              microphoneType = MicrophoneType.M4939;
              soundField = SoundField.DifuseField;
              windscreenCorrection = WindScreenCorrection.NoCorrection;
              break;
            case "12":	// 4188-0L06 + 1_2_INCH Nyboe	
              microphoneType = MicrophoneType.M4190;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.UA1404;
              break;
            case "13":	// 4952 0.7 INCH MIDBORASS	
              microphoneType = MicrophoneType.M49520;
              soundField = SoundField.FreeField;
              windscreenCorrection = WindScreenCorrection.UA1404;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_MICROPHONE_SERIAL_NUMBER == node.Name)
        {
          microphoneSerialNumber = node.FirstChild.Value;
        }
        else if (XmlConstants.ELEMENT_SHORT_RECORDING_LENGTH == node.Name)
        {
          // Both recording lengths are stored as parsed, with no range check here.
          shortRecordingLength = int.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_EVENT_RECORDING_LENGTH == node.Name)
        {
          eventRecordingLength = int.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_RECORDING_QUALITY == node.Name)
        {
          // Text that is not recognised leaves recordingQuality unchanged. The recording mode
          // below works the same way.
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_LISTENING:
              recordingQuality = NMTSoundRecordingQuality.Listening;
              break;
            case XmlConstants.VALUE_ANALYSIS:
              recordingQuality = NMTSoundRecordingQuality.Analysis;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_RECORDING_MODE == node.Name)
        {
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_OFF:
              recordingMode = NMTSoundRecordingMode.Off;
              break;
            case XmlConstants.VALUE_EVENT:
              recordingMode = NMTSoundRecordingMode.EventReport;
              break;
            case XmlConstants.VALUE_SHORT:
              recordingMode = NMTSoundRecordingMode.ShortReport;
              break;
            case XmlConstants.VALUE_CONTINUOUS:
              recordingMode = NMTSoundRecordingMode.Continuous;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_PEAK_RECORDING_LEVEL == node.Name)
        {
          peakRecordingLevel = int.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_WEATHER_INTERVAL == node.Name)
        {
          weatherInterval = int.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_MEASUREMENT_CONTROL == node.Name)
        {		// Old format, keep for backward compatibility
          // Old-format element. Each child named type must carry both an id and a measure
          // attribute. The measure value is parsed only to check that it is a valid bool, and the
          // result is discarded.
          foreach (XmlNode child in node.ChildNodes)
          {
            // 127 marks an id that has not been read yet, so a child without an id attribute is
            // skipped.
            EnmNoiseTypes type = (EnmNoiseTypes)127;
            int parsed = 0;
            if ("type" == child.Name)
            {
              foreach (XmlNode attrib in child.Attributes)
              {
                if ("id" == attrib.Name)
                {
                  type = (EnmNoiseTypes)int.Parse(attrib.InnerText);
                  parsed++;
                }
                else if ("measure" == attrib.Name)
                {
                  bool.Parse(attrib.InnerText);
                  parsed++;
                }
              }
            }
            // Realtime types, and types not matched in the switch, are ignored. When several
            // children match the same group, the last one wins.
            if (2 == parsed
              && (EnmNoiseTypes)127 != type && !EnmReportBase.IsRealtime(type))
            {
              // The half-second event type sets the event report type. Short and one-hour types,
              // plain or SWP27, set their own report fields.
              switch (type)
              {
                case EnmNoiseTypes.EVENT_HALF_SECOND_REPORT_TYPE:
                  noiseEventReportType = type;
                  break;
                case EnmNoiseTypes.SHORT_REPORT_TYPE:
                case EnmNoiseTypes.SHORT_REPORT_SWP27_TYPE:
                  shortReportType = type;
                  break;
                case EnmNoiseTypes.ONE_HOUR_REPORT_TYPE:
                case EnmNoiseTypes.ONE_HOUR_REPORT_SWP27_TYPE:
                  oneHourReportType = type;
                  break;
              }
            }
          }
        }
        else if (XmlConstants.ELEMENT_COMPLETE_EVENT_SPECTRA_REPORT == node.Name)
        {
          completeEventSpectra = bool.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_HALF_SECOND == node.Name)
        {
          halfSecond = bool.Parse(node.FirstChild.Value);
        }
        else if (XmlConstants.ELEMENT_BANDWIDTH == node.Name)
        {
          // Text that is not recognised falls back to third octaves.
          switch (node.FirstChild.Value)
          {
            case XmlConstants.VALUE_THIRD_OCTAVES:
              cpbBandwidth = CpbBandwidth.ThirdOctaves;
              break;
            case XmlConstants.VALUE_OCTAVES:
              cpbBandwidth = CpbBandwidth.Octaves;
              break;
            default:
              cpbBandwidth = CpbBandwidth.ThirdOctaves;
              break;
          }
        }
        else if (XmlConstants.ELEMENT_EVENT_MAX_WIND_SPEED == node.Name)
        {
          eventMaxWindSpeed = bool.Parse(node.FirstChild.Value);
        }
      }
      catch (Exception e)
      {
        // The original exception is kept as the inner exception, so the caller sees both which
        // element failed and why.
        throw new Exception("node.Name=" + node.Name, e);
      }
		}

		/// <summary>
		/// si must be non-null, and its arrays must be at least as long as its counts. The
		/// percentage values are copied into this instance's own array, while the calibration and
		/// event-level arrays are built new.
		/// </summary>
		public void Update( SetupInfo si)
		{
			timeStart = si.timeStart;
			timeEnd = si.timeEnd;
			// The count is taken from the source array's length, so it always matches the new
			// array.
			noCicTimes = si.cicTimes.Length;
			cicTimes = new TimeSpan[noCicTimes];
			for( int i = 0; i < noCicTimes; i++)
				cicTimes[i] = new TimeSpan( si.cicTimes[i].Ticks);
			summerTimeFrom = si.summerTimeFrom;
			summerTimeTo = si.summerTimeTo;
			variableMinuteDataDuration= si.variableMinuteDataDuration;
			variableMinuteDataLnPercentages[0] = si.variableMinuteDataLnPercentages[0];
			variableMinuteDataLnPercentages[1] = si.variableMinuteDataLnPercentages[1];
			variableMinuteDataLnPercentages[2] = si.variableMinuteDataLnPercentages[2];
			variableMinuteDataLnPercentages[3] = si.variableMinuteDataLnPercentages[3];
			variableMinuteDataLnPercentages[4] = si.variableMinuteDataLnPercentages[4];

      timeWeight = si.timeWeight;

      freqWeight = si.freqWeight;
      freqWeight2 = si.freqWeight2;
      peakFreqWeight = si.peakFreqWeight;
			cpbBandwidth = si.cpbBandwidth;
      broadBandFreqWeight = si.broadBandFreqWeight;

			// For example, 3 levels give a 24-slot array with slots 3 to 23 at default values, and
			// 30 levels give 30 slots.
			noEventLevels = si.noEventLevels;
			// Only the used levels are copied, but the array keeps room for at least 24.
			eventLevels = new EventLevels[Math.Max(noEventLevels, 24)];
			for( int i = 0; i < noEventLevels; i++)
			{
				eventLevels[i].hourFrom = new TimeSpan( si.eventLevels[i].hourFrom.Ticks);
				eventLevels[i].setl = si.eventLevels[i].setl;
				eventLevels[i].minDuration = si.eventLevels[i].minDuration;
				eventLevels[i].maxDuration = si.eventLevels[i].maxDuration;
				eventLevels[i].endDuration = si.eventLevels[i].endDuration;
        eventLevels[i].triggerType = si.eventLevels[i].triggerType;
			}

			// Strings such as the serial number and time zone are copied by reference. .NET
			// strings are immutable, so neither instance can change the other's text.
			microphone = si.microphone;
			microphoneType = si.microphoneType;
			microphoneSerialNumber = si.microphoneSerialNumber;
			shortRecordingLength = si.shortRecordingLength;
			eventRecordingLength = si.eventRecordingLength;
			recordingQuality = si.recordingQuality;
			recordingMode = si.recordingMode;
			soundField = si.soundField;
			windscreenCorrection = si.windscreenCorrection;
			peakRecordingLevel = si.peakRecordingLevel;

			weatherInterval = si.weatherInterval;
      completeEventSpectra = si.completeEventSpectra;
      halfSecond = si.halfSecond;
      noiseEventReportType = si.noiseEventReportType;
			timeZone = si.timeZone;  
			actuator = si.actuator;
			indicateCalibration = si.indicateCalibration;
      eventMaxWindSpeed = si.eventMaxWindSpeed;
      shortReportType = si.shortReportType;
      oneHourReportType = si.oneHourReportType;
    }
	}
}
