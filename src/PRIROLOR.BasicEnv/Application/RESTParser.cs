/*
 * Runs a small REST interface on its own background thread. The Homepage layer hands each request
 * over as a text file, and this code cuts the method, path and body out of that file by offsets.
 * The path selects the model's setup, preferences, output-data or command collection. Parameter
 * requests go through Execute, which reads or writes parameters as JSON through a formatter
 * delegate, and command requests go through Commands. The response flags and the status field are
 * shared instance state: they are reset at the start of every loop pass, may be changed by a POST
 * body, and are read by the JSON writers and by SendResponse. Block lists of parameter and command
 * names are built before the thread starts; they hide those entries from every listing and refuse
 * writes to them or execution of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PRIROLOR.Platform.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using HomepageWrapper;

using PRIROLOR.Platform.Utility.DotNETExtensions;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Owns the worker thread from construction until Dispose. Requests are handled strictly one
	/// after another, because each pass of the loop sends its response before it waits for the next
	/// request.
	/// </summary>
	public class RESTParser : IDisposable
    {
        /// <summary>
        /// Signature shared by WriteSetupParameter and WriteOutputParameter. The REST loop picks
        /// one per URI segment and passes it into Execute, which calls it once for every parameter
        /// it emits. Each call writes one complete JSON object into the array that Execute has
        /// already opened.
        /// </summary>
        [CLSCompliant(false)]
        public delegate void WriteFormater(JsonTextWriter jsonWriter, IParameter parameter);

        /// <summary>
        /// Anything other than the five recognised verbs maps to UNKNOWN, which is answered with
        /// 404. DELETE is recognised, but Execute only returns an empty body for it and Commands
        /// returns "OK", so it changes nothing.
        /// </summary>
        private enum Methods { GET, PUT, DELETE, POST, OPTIONS, UNKNOWN };

        /// <summary>
        /// These names serve both as JSON property names, read from request bodies and written into
        /// responses. commandsName is also the URI segment that routes to Commands, so renaming it
        /// changes the URI and the JSON key together.
        /// </summary>
        private const string localName = "LocalName";
        private const string valueName = "Value";
        private const string unitName = "Unit";
        private const string parametersName = "Parameters";
        private const string valueDomainName = "ValueDomain";
        private const string nameName = "Name";
        private const string enumAsIntName = "EnumAsInt";
        private const string undefinedName = "Undefined";
        private const string commandsName = "Commands";

        /// <summary>
        /// HTTP status codes that end up in status and are passed to Homepage.RESTResponse when the
        /// response is sent.
        /// </summary>
        private const int badRequest = 400;
        private const int notFound = 404;
        private const int ok = 200;

        /// <summary>
        /// Supplies the parameter collections, the command table and the busy flag that the loop
        /// polls before it handles a request.
        /// </summary>
        private IModel model;
        /// <summary>
        /// The worker thread and the flag its loop checks between requests. Dispose clears the
        /// flag, but the loop only sees this after its current WaitForREST call returns.
        /// </summary>
        private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread RESTThread;
        private bool RESTThreadRunning;

        /// <summary>
        /// Flags choosing which properties the formatters emit. DefaultResponse resets them at the
        /// start of every request, so a POST that changes them affects only its own response.
        /// </summary>
        private bool localNameResponse;
        private bool valueResponse;
        private bool unitResponse;
        private bool valueDomainResponse;
        private bool nameResponse;
        private bool enumAsIntResponse;
        private bool undefinedResponse;

        /// <summary>
        /// Status of the request being handled. It is set to ok at the start of each pass,
        /// overwritten by handlers on errors, and read by SendResponse.
        /// </summary>
        private int status;

        /// <summary>
        /// Lookup tables built from the name arrays below. Only the keys are used; the values are
        /// empty strings. Keys are compared by string equality, so the lookup is case-sensitive.
        /// </summary>
        private Hashtable notAllowedParameters;
        private Hashtable notAllowedCommands;

        /// <summary>
        /// Parameter names that are never listed, never written and answered as unknown. The names
        /// must stay unique, because NotAllowedParameters adds them with Hashtable.Add, which
        /// throws on a duplicate key and would fail the constructor.
        /// </summary>
        private string[] notAllowedParameterNames =
        {
            "WindScreenCorrectionObsolete",
            "WindScreenCorrectionObsolete2",
            "WindScreenCorrection4189",
            "WindScreenCorrection4191",
            "WindScreenCorrection4193",
            "WindScreenCorrection49520",
            "WindScreenCorrection495290",
            "WindScreenAutoDetect4189",
            "WindScreenAutoDetect4191",
            "WindScreenAutoDetect4193",
            "WindScreenAutoDetect49520",
            "WindScreenAutoDetect495290",
            "WindScreenAutoDetect4950",
            "WindScreenCorrection4950",
            "WindScreenCorrection4190",
            "WindScreenAutoDetect4190",
            "WindScreenCorrection4197",
            "WindScreenCorrection4939",
            "WindScreenAutoDetect4939",
            "WindScreenAutoDetect4197",
            "WindScreenCorrection4181",
            "WindScreenAutoDetect4181",
            "WindScreenCorrection4184A0",
            "WindScreenCorrection4184A90",
            "WindScreenAutoDetect4184A0",
            "WindScreenAutoDetect4184A90",
            "WindScreenCorrectionObsolete-Ch2",
            "WindScreenCorrectionObsolete2-Ch2",
            "WindScreenCorrection4189-Ch2",
            "WindScreenCorrection4191-Ch2",
            "WindScreenCorrection4193-Ch2",
            "WindScreenCorrection49520-Ch2",
            "WindScreenCorrection495290-Ch2",
            "WindScreenAutoDetect4189-Ch2",
            "WindScreenAutoDetect4191-Ch2",
            "WindScreenAutoDetect4193-Ch2",
            "WindScreenAutoDetect49520-Ch2",
            "WindScreenAutoDetect495290-Ch2",
            "WindScreenCorrectionUnknown-Ch2",
            "WindScreenAutoDetect4950-Ch2",
            "WindScreenCorrection4950-Ch2",
            "WindScreenCorrection4190-Ch2",
            "WindScreenAutoDetect4190-Ch2",
            "RangeSetting-Ch2",
            "WindScreenCorrection4197-Ch2",
            "WindScreenCorrection4939-Ch2",
            "WindScreenAutoDetect4939-Ch2",
            "WindScreenAutoDetect4197-Ch2",
            "WindScreenCorrection4181-Ch2",
            "WindScreenAutoDetect4181-Ch2",
            "WindScreenCorrection4184A0-Ch2",
            "WindScreenCorrection4184A90-Ch2",
            "WindScreenAutoDetect4184A0-Ch2",
            "WindScreenAutoDetect4184A90-Ch2",
            "AuxOutputObsolete",
            "AuxOutputObsolete2",
            "AuxOutputObsolete3",
            "AuxOutputObsolete4",
            "SoundRecordingModeObsolete",
            "MaxRecordingLevelObsolete",
            "MaxPeakRecordingLevelObsolete",
            "Channel",
            "Channel-Ch2"
        };

        /// <summary>
        /// Command names left out of the GET /Commands listing and refused by PUT. As with the
        /// parameter list, a duplicate entry would make the constructor throw while building the
        /// lookup table.
        /// </summary>
        private string[] notAllowedCommandNames =
        {
            "AssignBitmapToCamera",
            "CalibrationPageExit",
            "CaptureImage",
            "CloseViewProjectCommand",
            "CompassEnter",
            "CompassExit",
            "ContinueCalibration",
            "DeleteTransducer",
            "Event",
            "ExcludeSegment",
            "FreezeImageStreaming",
            "MatronSwitch",
            "InitializeCalibration",
            "InitializeCalibrationDetails",
            "InitializeCamera",
            "InitializeFieldCheck",
            "InitializePhaseCalibration",
            "ManipulateSegment",
            "NewProjectFromTemplate",
            "NextFrequency",
            "NextSegment",
            "PowerOffSuspendEnd",
            "PowerOffSuspendStart",
            "PreviousFrequency",
            "PreviousSegment",
            "ResetTemplate",
            "SaveLastCalibrationDate",
            "SaveMetaData",
            "StartCalibration",
            "StartCICCalibration",
            "SetCalibratorType",
            "SetCurrentJob",
            "SetCurrentSegment",
            "SetLocalDateTime",
            "SetPattern",
            "SetRowsAndColumns",
            "StartFieldCheck",
            "StartImageStreaming",
            "StartPhaseCalibration",
            "StartPhaseVerify",
            "StartSoundAnnotation",
            "StopCalibration",
            "StopCICCalibration",
            "StopFieldCheck",
            "StopPhaseCalibration",
            "StopPhaseVerify",
            "StopSoundAnnotation",
            "TerminateCalibration",
            "TerminateCalibrationDetails",
            "TerminateFieldCheck",
            "TerminatePhaseCalibration",
            "UpgradeStart",
            "UpgradeStop",
            "ViewProjectCommand",
            "AddReceiver",
            "AddSource",
            "NextRelation",
            "NoiseGenerator",
            "PreviousRelation"
        };

        /// <summary>
        /// Stores the model, builds both block tables and then starts the worker. The order
        /// matters: the thread uses the tables and the model as soon as it runs.
        /// </summary>
        public RESTParser(IModel model)
        {
            this.model = model;

            NotAllowedParameters();
            NotAllowedCommands();

            RESTThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(REST));
            // The flag is set before Start so that the loop does not end at once on its first
            // check.
            RESTThreadRunning = true;
            RESTThread.Name = "REST";
            RESTThread.Start();
            RESTThread.SetThreadQuantum(0);

            return;
        }

        /// <summary>
        /// Defaults for each request: Name, Value, Unit, EnumAsInt and Undefined are on; LocalName
        /// and ValueDomain are off until a POST body turns them on.
        /// </summary>
        private void DefaultResponse()
        {
            localNameResponse = false;
            valueResponse = true;
            unitResponse = true;
            valueDomainResponse = false;
            nameResponse = true;
            enumAsIntResponse = true;
            undefinedResponse = true;

            return;
        }

        /// <summary>
        /// Worker loop. It waits for a request, waits while a measurement is running, parses the
        /// request file, routes by the first path segment and writes exactly one response, except
        /// when the outer catch fires.
        /// </summary>
        private void REST()
        {
            // Offsets filled in by WaitForREST. The method runs from 0 to method, the path from
            // method to pathInfoEnd, and the body from pathInfoEnd to dataEnd.
            int method = 0;
            int pathInfoEnd = 0;
            int dataEnd = 0;

            StreamReader requestReader = null;

            Homepage.InitializeREST();
            while (RESTThreadRunning)
            {
                string PathInfo = null;

                try
                {
                    // The status and the response flags are reset on every pass, so nothing from
                    // the previous request carries over.
                    status = ok;
                    DefaultResponse();

                    // A return value of 1 stops the worker. Returning here leaves the method
                    // directly, so DeInitializeREST below runs only when the loop ends because
                    // RESTThreadRunning was cleared.
                    if (Homepage.WaitForREST(out method, out pathInfoEnd, out dataEnd) == 1)
                    {
                        RESTThreadRunning = false;
                        return;
                    }

                    // Request handling is held back while the model reports a measurement in
                    // progress. The flag is checked every 600 ms.
                    while (model.TemplateModel.MeasurementBusy)
                    {
                        System.Threading.Thread.Sleep(600);
                    }

                    // Example: with the file text PUT/Setup/Units{"Value":1}, method is 3,
                    // pathInfoEnd is 15 and dataEnd is 26. This gives the method "PUT", the path
                    // "/Setup/Units" and the body {"Value":1}.
                    requestReader = new StreamReader(@"\RESTRequest.txt");
                    string request = requestReader.ReadToEnd();

                    // The verb is upper-cased first, so "get" and "GET" are both matched as GET.
                    string methodString = request.Substring(0, method);
                    methodString = methodString.ToUpper();

                    Methods methodEnum = Methods.UNKNOWN;

                    switch (methodString)
                    {
                        case "GET":
                            methodEnum = Methods.GET;
                            break;

                        case "PUT":
                            methodEnum = Methods.PUT;
                            break;

                        case "DELETE":
                            methodEnum = Methods.DELETE;
                            break;

                        case "POST":
                            methodEnum = Methods.POST;
                            break;

                        case "OPTIONS":
                            methodEnum = Methods.OPTIONS;
                            break;

                        default:
                            methodEnum = Methods.UNKNOWN;
                            break;
                    }

                    // An unknown verb gets 404 and a non-partial error body that names the verb.
                    // No routing is attempted.
                    if (methodEnum == Methods.UNKNOWN)
                    {
                        status = notFound; // Not Found
                        PathInfo = request.Substring(method, pathInfoEnd - method);
                        SendResponse(GenerateErrorResponse(false, PathInfo, "Unknown method : " + methodString));
                    }
                    else
                    {
                        string response = "Unknown Error";

                        // OPTIONS is answered with 200 and an empty body, without looking at the
                        // path.
                        if (methodEnum == Methods.OPTIONS)
                        {
                            status = ok; // OK
                            response = "";
                        }
                        else
                        {
                            try
                            {
                                // Splitting "/Setup/Units" on '/' gives "", "Setup" and "Units".
                                // The leading empty element explains why the resource name is at
                                // index 1 and the parameter or command name at index 2.
                                PathInfo = request.Substring(method, pathInfoEnd - method);
                                char[] delim = { '/' };
                                string[] pathInfoElements = PathInfo.Split(delim);

                                string data = request.Substring(pathInfoEnd, dataEnd - pathInfoEnd);

                                // More than three elements, for example "/Setup/Units/X", is
                                // answered as an unknown URI with 404.
                                if (pathInfoElements.Length > 3)
                                {
                                    status = notFound; // Not Found
                                    response = GenerateErrorResponse(false, PathInfo, "Unknown URI");
                                }
                                else
                                {
                                    // A path with no '/' gives a single element, so this indexing
                                    // throws. The catch below then answers with 400.
                                    switch (pathInfoElements[1])
                                    {
                                        // REST/Setup

                                        case "Setup":
                                            // Setup parameters are written in the setup format,
                                            // which includes ValueDomain when requested but no
                                            // Unit.
                                            Execute(methodEnum, pathInfoElements, data,
                                                model.SetupParameters, new WriteFormater(WriteSetupParameter),
                                                out response);
                                            break;

                                        // REST/Commands

                                        case commandsName:
                                            // Commands uses its own handler instead of Execute,
                                            // because commands have no parameter collection or
                                            // formatter.
                                            Commands(methodEnum, pathInfoElements, data,
                                                out response);
                                            break;

                                        // REST/Data

                                        case "Data":
                                            // Output data uses WriteOutputParameter, which adds
                                            // the Unit property and filters out blocked parameters
                                            // itself.
                                            Execute(methodEnum, pathInfoElements, data,
                                                model.OutputParameters, new WriteFormater(WriteOutputParameter),
                                                out response);
                                            break;

                                        // REST/Preferences

                                        case "Preferences":
                                            // Preferences map to the model's system parameters but
                                            // share the setup formatter.
                                            Execute(methodEnum, pathInfoElements, data,
                                                model.SystemParameters, new WriteFormater(WriteSetupParameter),
                                                out response);
                                            break;

                                        default:
                                            status = notFound; // Not Found
                                            response = GenerateErrorResponse(false, PathInfo, "Unknown URI");
                                            break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Every exception from the handlers ends here. This replaces any
                                // status a handler set before it threw with 400, and marks the
                                // error body as partial. PathInfo may still be null if the path
                                // substring itself failed.
                                status = badRequest; // BadRequest
                                response = GenerateErrorResponse(true, PathInfo, "Exception " + ex.Message);
                            }
                        }

                        // Sent for every recognised verb, including OPTIONS with its empty body
                        // and PUT with an empty or "OK" body.
                        SendResponse(response);
                    }

                    // The reader is closed and cleared on the normal path, so the outer catch
                    // never closes it a second time.
                    requestReader.Close();
                    requestReader = null;
                }
                catch
                {
                    // Failures outside the inner handler, such as a missing request file or a bad
                    // offset, only close the reader. No response is sent and the loop goes on to
                    // wait for the next request.
                    if (requestReader != null)
                    {
                        requestReader.Close();
                    }
                }
            }

            // Reached only when the loop ends because RESTThreadRunning is false at the top of a
            // pass.
            Homepage.DeInitializeREST();

            return;
        }

        /// <summary>
        /// Handles /Commands. GET lists the allowed command tags, and PUT runs one named command
        /// with an optional string argument. An error sets status and throws, leaving the REST loop
        /// to build the error body.
        /// </summary>
        private void Commands(Methods method, string[] pathInfoElements, string data,
            out string response)
        {
            switch (method)
            {
                case Methods.GET:
                    // http://127.0.0.1/REST/Commands
                    if (pathInfoElements.Length == 2)
                    {
                        // Builds a body such as {"Commands":[{"Name":"A"},{"Name":"B"}]}, listing
                        // only tags that are not in the block list.
                        StringBuilder sb = new StringBuilder();
                        StringWriter sw = new StringWriter(sb);
                        JsonTextWriter jw = new JsonTextWriter(sw);

                        jw.WriteStartObject();
                        jw.WritePropertyName(commandsName);
                        jw.WriteStartArray();

                        // Each table entry's value is cast to Command, and its Tag is what clients
                        // see and later send back as the command name.
                        foreach (DictionaryEntry entry in model.Commands)
                        {
                            if (AllowedCommands(((Command)entry.Value).Tag))
                            {
                                jw.WriteStartObject();

                                jw.WritePropertyName(nameName);
                                jw.WriteValue(((Command)entry.Value).Tag);

                                jw.WriteEndObject();
                            }
                        }

                        jw.WriteEndArray();
                        jw.WriteEndObject();

                        response = sw.ToString();
                    }
                    else
                    {
                        // GET with a command name, such as /Commands/X, is refused. Only the bare
                        // list URI is accepted.
                        status = badRequest; // BadRequest
                        throw new Exception("Unknown URI");
                    }
                    break;

                // http://127.0.0.1/REST/Commands/Command1
                //  { "Value":        "5"
                //  }

                // http://127.0.0.1/REST/Commands/Command2
                //  { "Value":        true
                //  }

                // http://127.0.0.1/REST/Commands/Command3
                //  { "Value":        65
                //  }

                case Methods.PUT:
                    // PUT needs exactly /Commands/<Name>. The shorter list URI is refused with
                    // "Missing Command".
                    if (pathInfoElements.Length == 3)
                    {
                        JToken jt = null;

                        // An empty body runs the command with no argument. A non-empty body must
                        // be a JSON object, or Parse throws and the loop answers with 400.
                        if (data != "")
                        {
                            JObject request = JObject.Parse(data);
                            jt = request[valueName];
                        }

                        // The block check comes after parsing, so a malformed body is reported as
                        // an exception even for a blocked command.
                        if (AllowedCommands(pathInfoElements[2]))
                        {
                            if (jt != null)
                            {
                                // Whatever JSON primitive Value holds is converted to a string
                                // before it is passed to the command, as the number and boolean
                                // examples above show.
                                model.Commands[pathInfoElements[2]].Execute((string)jt);
                            }
                            else
                            {
                                model.Commands[pathInfoElements[2]].Execute();
                            }
                        }
                        else
                        {
                            status = badRequest; // Bad Request
                            throw new Exception("Command not allowed");
                        }
                    }
                    else
                    {
                        status = badRequest; // BadRequest
                        throw new Exception("Missing Command");
                    }
                    response = "OK";
                    break;

                // POST, DELETE and OPTIONS on /Commands do nothing and answer "OK" with the status
                // left at 200.
                default:
                    response = "OK";
                    break;
            }

            return;
        }

        /// <summary>
        /// Writes one object with the properties Name, Value, LocalName, ValueDomain and Undefined,
        /// in that order, each only when its flag is on. Unit is never written here.
        /// </summary>
        private void WriteSetupParameter(JsonTextWriter jsonWriter, IParameter parameter)
        {
            jsonWriter.WriteStartObject();

            if (nameResponse)
            {
                jsonWriter.WritePropertyName(nameName);
                jsonWriter.WriteValue(parameter.Name);
            }

            if (valueResponse)
            {
                WriteParameter(jsonWriter, parameter);
            }

            if (localNameResponse)
            {
                jsonWriter.WritePropertyName(localName);
                jsonWriter.WriteValue(parameter.LocalName);
            }

            if (valueDomainResponse)
            {
                WriteValueDomain(jsonWriter, parameter);
            }

            if (undefinedResponse)
            {
                jsonWriter.WritePropertyName(undefinedName);
                jsonWriter.WriteValue(parameter.Undefined);
            }

            jsonWriter.WriteEndObject();

            return;
        }

        /// <summary>
        /// Writes the Value property. Undefined parameters get an empty string, scalars (Rank 0)
        /// use the typed accessors, and arrays are emitted element by element only for Boolean,
        /// Double, Int16 and Int32.
        /// </summary>
        private void WriteParameter(JsonTextWriter jsonWriter, IParameter parameter)
        {
            if (valueResponse)
            {
                jsonWriter.WritePropertyName(valueName);

                if (parameter.Undefined)
                {
                    jsonWriter.WriteValue("");
                }
                else
                {
                    try
                    {
                        if (parameter.Rank == 0)
                        {
                            switch (parameter.DataType)
                            {
                                case ParameterDataType.Boolean:
                                    // With EnumAsInt on, which is the default, booleans are sent
                                    // as 1 or 0 rather than true or false, matching what
                                    // SetSetupParameter accepts back.
                                    if (enumAsIntResponse)
                                    {
                                        jsonWriter.WriteValue(parameter.ValueBoolean ? 1 : 0);
                                    }
                                    else
                                    {
                                        jsonWriter.WriteValue(parameter.ValueBoolean);
                                    }
                                    break;

                                case ParameterDataType.Byte:
                                    jsonWriter.WriteValue(parameter.ValueByte);
                                    break;

                                case ParameterDataType.Char:
                                    jsonWriter.WriteValue(parameter.ValueChar);
                                    break;

                                case ParameterDataType.DateTime:
                                    // DateTime is sent as raw ticks, the same form
                                    // SetSetupParameter expects when the value is written back.
                                    jsonWriter.WriteValue(parameter.ValueDateTime.Ticks);
                                    break;

                                case ParameterDataType.DateTimeZone:
                                    // DateTimeZone is sent as ToString text, which follows the
                                    // current culture's formatting and has no matching write path.
                                    jsonWriter.WriteValue(parameter.ValueDateTime.ToString());
                                    break;

                                // Decimal, SByte, the unsigned types and the non-value kinds are
                                // not converted; the literal string "Unknown" is written instead.
                                case ParameterDataType.Decimal:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.Double:
                                    jsonWriter.WriteValue(parameter.ValueDouble);
                                    break;

                                case ParameterDataType.Enum:
                                    if (enumAsIntResponse)
                                    {
                                        // Enum values go out as their integer when EnumAsInt is
                                        // on, otherwise as the member name from ToString.
                                        jsonWriter.WriteValue((int)parameter.Value);
                                    }
                                    else
                                    {
                                        jsonWriter.WriteValue(parameter.Value.ToString());
                                    }
                                    break;

                                case ParameterDataType.Int16:
                                    jsonWriter.WriteValue(parameter.ValueInt16);
                                    break;

                                case ParameterDataType.Int32:
                                    jsonWriter.WriteValue(parameter.ValueInt32);
                                    break;

                                case ParameterDataType.Int64:
                                    jsonWriter.WriteValue(parameter.ValueInt64);
                                    break;

                                case ParameterDataType.SByte:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.Single:
                                    jsonWriter.WriteValue(parameter.ValueSingle);
                                    break;

                                case ParameterDataType.String:
                                    jsonWriter.WriteValue(parameter.ValueString);
                                    break;

                                case ParameterDataType.TimeSpan:
                                    // TimeSpan is sent in milliseconds, so 1.5 seconds becomes
                                    // 1500. SetSetupParameter reads it back the same way.
                                    jsonWriter.WriteValue(parameter.ValueTimeSpan.TotalMilliseconds);
                                    break;

                                case ParameterDataType.UInt16:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.UInt32:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.UInt64:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.None:
                                case ParameterDataType.Object:
                                case ParameterDataType.Parameter:
                                case ParameterDataType.Marker:
                                    jsonWriter.WriteValue("Unknown");
                                    break;
                            }
                        }
                        else
                        {
                            // For Rank above 0, only Boolean, Double, Int16 and Int32 are emitted
                            // as JSON arrays. The other types fall back to the same scalar
                            // accessor or placeholder used for Rank 0.
                            switch (parameter.DataType)
                            {
                                case ParameterDataType.Boolean:
                                    jsonWriter.WriteStartArray();
                                    // Boolean array elements are always written as true or false,
                                    // whatever EnumAsInt says.
                                    bool[] booleanArray = (bool[])parameter.Value;
                                    for (int i = 0; i < booleanArray.Length; i++)
                                    {
                                        jsonWriter.WriteValue(booleanArray[i]);
                                    }
                                    jsonWriter.WriteEndArray();
                                    break;

                                case ParameterDataType.Byte:
                                    jsonWriter.WriteValue(parameter.ValueByte);
                                    break;

                                case ParameterDataType.Char:
                                    jsonWriter.WriteValue(parameter.ValueChar);
                                    break;

                                case ParameterDataType.DateTime:
                                    jsonWriter.WriteValue(parameter.ValueDateTime.Ticks);
                                    break;

                                case ParameterDataType.DateTimeZone:
                                    jsonWriter.WriteValue(parameter.ValueDateTime.ToString());
                                    break;

                                case ParameterDataType.Decimal:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.Double:
                                    jsonWriter.WriteStartArray();
                                    double[] doubleArray = (double[])parameter.Value;
                                    for (int i = 0; i < doubleArray.Length; i++)
                                    {
                                        jsonWriter.WriteValue(doubleArray[i]);
                                    }
                                    jsonWriter.WriteEndArray();
                                    break;

                                case ParameterDataType.Enum:
                                    if (enumAsIntResponse)
                                    {
                                        jsonWriter.WriteValue((int)parameter.Value);
                                    }
                                    else
                                    {
                                        jsonWriter.WriteValue(parameter.Value.ToString());
                                    }
                                    break;

                                case ParameterDataType.Int16:
                                    jsonWriter.WriteStartArray();
                                    short[] int16Array = (short[])parameter.Value;
                                    for (int i = 0; i < int16Array.Length; i++)
                                    {
                                        jsonWriter.WriteValue(int16Array[i]);
                                    }
                                    jsonWriter.WriteEndArray();
                                    break;

                                case ParameterDataType.Int32:
                                    jsonWriter.WriteStartArray();
                                    int[] int32Array = (int[])parameter.Value;
                                    for (int i = 0; i < int32Array.Length; i++)
                                    {
                                        jsonWriter.WriteValue(int32Array[i]);
                                    }
                                    jsonWriter.WriteEndArray();
                                    break;

                                case ParameterDataType.Int64:
                                    jsonWriter.WriteValue(parameter.ValueInt64);
                                    break;

                                case ParameterDataType.SByte:
                                    jsonWriter.WriteValue("Unknown");
                                    break;

                                case ParameterDataType.Single:
                                    jsonWriter.WriteValue(parameter.ValueSingle);
                                    break;

                                case ParameterDataType.String:
                                    jsonWriter.WriteValue(parameter.ValueString);
                                    break;

                                case ParameterDataType.TimeSpan:
                                    jsonWriter.WriteValue(parameter.ValueTimeSpan.TotalMilliseconds);
                                    break;

                                case ParameterDataType.UInt16:
                                    // All three unsigned array types write this same fixed message
                                    // string.
                                    jsonWriter.WriteValue("Range=1 UInt16 not supported");
                                    break;

                                case ParameterDataType.UInt32:
                                    jsonWriter.WriteValue("Range=1 UInt16 not supported");
                                    break;

                                case ParameterDataType.UInt64:
                                    jsonWriter.WriteValue("Range=1 UInt16 not supported");
                                    break;

                                case ParameterDataType.None:
                                case ParameterDataType.Object:
                                case ParameterDataType.Parameter:
                                case ParameterDataType.Marker:
                                    jsonWriter.WriteValue("Unknown");
                                    break;
                            }
                        }
                    }
                    catch
                    {
                        // An exception while reading the value writes an empty string in its
                        // place. This keeps the property when the failure happens before anything
                        // was written for the value.
                        jsonWriter.WriteValue("");
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Writes a ValueDomain array. Booleans list "true" and "false" as strings, and Enum and
        /// String domains list the entries of the first domain element. Every other type gives an
        /// empty array.
        /// </summary>
        private void WriteValueDomain(JsonTextWriter jsonWriter, IParameter parameter)
        {
            IValueDomainListCollection valueDomainListCollection = null;

            jsonWriter.WritePropertyName(valueDomainName);
            jsonWriter.WriteStartArray();

            switch (parameter.ValueDomain.DataType)
            {
                case ParameterDataType.Boolean:
                    jsonWriter.WriteValue("true");
                    jsonWriter.WriteValue("false");
                    break;

                case ParameterDataType.Enum:
                    // Only Elements[0] is used. An Enum or String domain with no elements produces
                    // an empty array.
                    if (parameter.ValueDomain.Elements.Count > 0)
                    {
                        valueDomainListCollection = parameter.ValueDomain.Elements[0].List;

                        for (int i = 0; i < valueDomainListCollection.Count; i++)
                        {
                            if (enumAsIntResponse)
                            {
                                // Each enum entry is listed as its Value when EnumAsInt is on, and
                                // as its Text otherwise, mirroring how WriteParameter sends the
                                // current value.
                                jsonWriter.WriteValue(valueDomainListCollection[i].Value);
                            }
                            else
                            {
                                jsonWriter.WriteValue(valueDomainListCollection[i].Text);
                            }
                        }
                    }
                    break;

                case ParameterDataType.String:
                    if (parameter.ValueDomain.Elements.Count > 0)
                    {
                        valueDomainListCollection = parameter.ValueDomain.Elements[0].List;

                        for (int i = 0; i < valueDomainListCollection.Count; i++)
                        {
                            jsonWriter.WriteValue(valueDomainListCollection[i].Text);
                        }
                    }
                    break;
            }

            jsonWriter.WriteEndArray();

            return;
        }

        /// <summary>
        /// Writes a JSON token into the parameter when the token's JSON type suits the data type. A
        /// mismatched token is silently ignored, a null parameter is a no-op, and a null token
        /// throws on its first Type check.
        /// </summary>
        private void SetSetupParameter(JToken token, IParameter parameter)
        {
            if (parameter == null)
            {
                return;
            }

            switch (parameter.DataType)
            {
                case ParameterDataType.Boolean:
                    if (token.Type == JTokenType.Boolean)
                    {
                        parameter.ValueBoolean = (bool)token;
                    }
                    else if (token.Type == JTokenType.Integer)
                    {
                        // Only the integers 0 and 1 are accepted for booleans. Any other integer,
                        // such as 2, leaves the value unchanged.
                        if ((int)token == 0)
                        {
                            parameter.ValueBoolean = false;
                        }

                        if ((int)token == 1)
                        {
                            parameter.ValueBoolean = true;
                        }
                    }
                    break;

                case ParameterDataType.Enum:
                    Type type = parameter.Type;

                    if (type.IsEnum)
                    {
                        if (token.Type == JTokenType.String)
                        {
                            // Enum names are parsed case-insensitively. An unknown name makes
                            // Enum.Parse throw, which the loop answers with 400.
                            parameter.Value = Enum.Parse(type, (string)token, true);
                        }
                        else if (token.Type == JTokenType.Integer)
                        {
                            parameter.Value = (int)token;
                        }
                    }
                    break;

                case ParameterDataType.Byte:
                    if (token.Type == JTokenType.Integer)
                    {
                        // The value is read as int and then narrowed. In the default unchecked
                        // context 300 becomes 44.
                        parameter.ValueByte = (byte)(int)token;
                    }
                    break;

                case ParameterDataType.Char:
                    if (token.Type == JTokenType.String)
                    {
                        // Only the first character of the string is used. An empty string throws
                        // and is answered with 400.
                        parameter.ValueChar = ((string)token)[0];
                    }
                    break;

                case ParameterDataType.DateTime:
                    if (token.Type == JTokenType.Integer)
                    {
                        // The integer is taken as ticks, the same form WriteParameter emits.
                        parameter.ValueDateTime = new DateTime((Int64)token);
                    }
                    break;

                case ParameterDataType.Double:
                    // Double and Single also accept JSON integers, so 5 and 5.0 both set the
                    // value.
                    if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
                    {
                        parameter.ValueDouble = (double)token;
                    }
                    break;

                case ParameterDataType.Int16:
                    if (token.Type == JTokenType.Integer)
                    {
                        parameter.ValueInt16 = (Int16)(int)token;
                    }
                    break;

                case ParameterDataType.Int32:
                    if (token.Type == JTokenType.Integer)
                    {
                        parameter.ValueInt32 = (int)token;
                    }
                    break;

                case ParameterDataType.Int64:
                    if (token.Type == JTokenType.Integer)
                    {
                        parameter.ValueInt64 = (Int64)token;
                    }
                    break;

                case ParameterDataType.Single:
                    if (token.Type == JTokenType.Float || token.Type == JTokenType.Integer)
                    {
                        parameter.ValueSingle = (float)token;
                    }
                    break;

                case ParameterDataType.String:
                    if (token.Type == JTokenType.String)
                    {
                        parameter.ValueString = (string)token;
                    }
                    break;

                case ParameterDataType.TimeSpan:
                    if (token.Type == JTokenType.Integer)
                    {
                        // The integer is taken as milliseconds, so 1500 gives 1.5 seconds.
                        parameter.ValueTimeSpan = TimeSpan.FromMilliseconds((Int64)token);
                    }
                    break;

                case ParameterDataType.UInt16:
                    // The unsigned cases write through the signed Int16, Int32 and Int64 setters.
                    // In the default unchecked context, 40000 is stored through ValueInt16 as
                    // -25536.
                    if (token.Type == JTokenType.Integer)
                    {
                        parameter.ValueInt16 = (Int16)(int)token;
                    }
                    break;

                case ParameterDataType.UInt32:
                    if (token.Type == JTokenType.Integer)
                    {
                        parameter.ValueInt32 = (int)token;
                    }
                    break;

                case ParameterDataType.UInt64:
                    if (token.Type == JTokenType.Integer)
                    {
                        parameter.ValueInt64 = (Int64)token;
                    }
                    break;
            }

            return;
        }

        /// <summary>
        /// Shared handler for the parameter resources. The path picks a single parameter or the
        /// whole collection. GET lists values, POST sets response flags and lists, and PUT writes
        /// values. It returns the JSON text, or an empty string for PUT and other verbs.
        /// </summary>
        private void Execute(Methods method, string[] pathInfoElements, string data,
            IParameterCollection parameterCollection, WriteFormater writeFormater,
            out string response)
        {
            IParameter parameter = null;
            response = "";

            /*
             * REST/URI
             *  pathInfoElements[0] should be empty, e.g. PathInfo is /Setup so there is an empty string before the first "/"
             *  pathInfoElements[1] should be "Setup"                   e.g. PathInfo is /Setup
             *  pathInfoElements[2] should be <ParameterName> (if any)  e.g. PathInfo is /Setup/Units
             *  pathInfoElements[n] where n > 2 should not exist
             */

            if (pathInfoElements.Length == 3)
            {
                // A named parameter that is missing or blocked throws before any JSON is written.
                // Because the loop catches the exception, the request is answered with 400.
                parameter = parameterCollection[pathInfoElements[2]];

                if ((parameter == null) || !AllowedParameters(parameter))
                {
                    status = notFound; // NotFound
                    throw new Exception("Unknown parameter : " + pathInfoElements[2]);
                }
            }

            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            JsonTextWriter jw = new JsonTextWriter(sw);

            switch (method)
            {
                case Methods.POST:
                    /*
                     * Use POST to access LocalName, ValueDomain and Unit.
                     * Request enables or disables the response.
                     * If no request is given response is unchanged (for ALL parameters).
                     * Use LocalName/ValueDomain/Unit = false in POST request to unsubscribe.
                     */

                    // Update response flags and send response

                    JObject jsonPostRequest = JObject.Parse(data);
                    // The flags are updated before anything is written, so the formatter calls
                    // below already honour the new LocalName, Unit, ValueDomain and other
                    // settings.
                    UpdateResponseInformation(jsonPostRequest);

                    JToken requestParameters = jsonPostRequest[parametersName];

                    jw.WriteStartObject();
                    jw.WritePropertyName(parametersName);
                    jw.WriteStartArray();

                    // A parameter named in the path is written first, ahead of any parameters
                    // listed in the body.
                    if (parameter != null)
                    {
                        writeFormater(jw, parameter);
                    }

                    IParameter singleParameter = null;

                    if (requestParameters != null)
                    {
                        // Each entry in the body's Parameters array is looked up by its Name.
                        // Blocked entries are skipped.
                        IEnumerable<JToken> requests = jsonPostRequest[parametersName].Children();

                        foreach (JToken request in requests)
                        {
                            singleParameter = parameterCollection[(string)request[nameName]];

                            if (AllowedParameters(singleParameter))
                            {
                                writeFormater(jw, singleParameter);
                            }
                        }
                    }

                    // The whole collection is listed only when there is no path parameter and
                    // singleParameter is still null, for example when the body has no Parameters
                    // array or an empty one.
                    if ((parameter == null) && (singleParameter == null))
                    {
                        for (int i = 0; i < parameterCollection.Count; i++)
                        {
                            parameter = parameterCollection[i];

                            if (AllowedParameters(parameter))
                            {
                                writeFormater(jw, parameter);
                            }
                        }
                    }

                    jw.WriteEndArray();
                    jw.WriteEndObject();

                    response = sw.ToString();
                    break;

                // GET returns {"Parameters":[...]} with either the single path parameter or every
                // allowed parameter in collection order.
                case Methods.GET:
                    // layout/data response

                    jw.WriteStartObject();
                    jw.WritePropertyName(parametersName);
                    jw.WriteStartArray();

                    if (parameter == null)
                    {
                        for (int i = 0; i < parameterCollection.Count; i++)
                        {
                            parameter = parameterCollection[i];

                            if (AllowedParameters(parameter))
                            {
                                writeFormater(jw, parameter);
                            }
                        }
                    }
                    else
                    {
                        writeFormater(jw, parameter);
                    }

                    jw.WriteEndArray();
                    jw.WriteEndObject();

                    response = sw.ToString();
                    break;

                // The body must be valid JSON even for a single parameter. An empty body makes
                // Parse throw and is answered with 400.
                case Methods.PUT:
                    /*
                     * Use PUT to access Value.
                     * Request is a new value.
                     */

                    JObject jsonPutRequest = JObject.Parse(data);

                    if (parameter == null)
                    {
                        // Without a path parameter, the body carries a Parameters array of objects
                        // with Name and Value. Each allowed entry is written in array order.
                        // Without that array, nothing changes.
                        JToken jputrequestParameters = jsonPutRequest[parametersName];
                        if (jputrequestParameters != null)
                        {
                            IEnumerable<JToken> requests = jsonPutRequest[parametersName].Children();

                            foreach (JToken request in requests)
                            {
                                parameter = parameterCollection[(string)request[nameName]];

                                if (AllowedParameters(parameter))
                                {
                                    SetSetupParameter(request[valueName], parameter);
                                }
                            }
                        }
                    }
                    else
                    {
                        // With a path parameter, the top-level Value property is the new value, as
                        // in {"Value":1}.
                        SetSetupParameter(jsonPutRequest[valueName], parameter);
                    }

                    break;

                // DELETE and OPTIONS leave response as an empty string.
                default:
                    break;
            }

            return;
        }

        /// <summary>
        /// Writes Name, Value, Unit, LocalName and Undefined, in that order, under their flags.
        /// Unlike the setup format, it filters blocked parameters itself by writing nothing, and it
        /// never writes ValueDomain.
        /// </summary>
        private void WriteOutputParameter(JsonTextWriter jsonWriter, IParameter parameter)
        {
            if (!AllowedParameters(parameter))
            {
                return;
            }

            jsonWriter.WriteStartObject();

            if (nameResponse)
            {
                jsonWriter.WritePropertyName(nameName);
                jsonWriter.WriteValue(parameter.Name);
            }

            if (valueResponse)
            {
                WriteParameter(jsonWriter, parameter);
            }

            if (unitResponse)
            {
                jsonWriter.WritePropertyName(unitName);

                // A parameter without a unit still gets a Unit property, with an empty string as
                // its value.
                if (parameter.Unit == null)
                {
                    jsonWriter.WriteValue("");
                }
                else
                {
                    jsonWriter.WriteValue(parameter.Unit.UnitText);
                }
            }

            if (localNameResponse)
            {
                jsonWriter.WritePropertyName(localName);
                jsonWriter.WriteValue(parameter.LocalName);
            }

            if (undefinedResponse)
            {
                jsonWriter.WritePropertyName(undefinedName);
                jsonWriter.WriteValue(parameter.Undefined);
            }

            jsonWriter.WriteEndObject();

            return;
        }

        /// <summary>
        /// Builds {"Partial":…,"URI":…,"Message":…}. Partial is true only for exceptions caught
        /// during routing. A null URI is written as JSON null.
        /// </summary>
        private string GenerateErrorResponse(bool partial, string URI, string message)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            JsonTextWriter jw = new JsonTextWriter(sw);

            jw.WriteStartObject();

            jw.WritePropertyName("Partial");
            jw.WriteValue(partial);

            jw.WritePropertyName("URI");
            jw.WriteValue(URI);

            jw.WritePropertyName("Message");
            jw.WriteValue(message);

            jw.WriteEndObject();

            return (sw.ToString());
        }

        /// <summary>
        /// The body is written and the file closed before Homepage is signalled with the status, so
        /// the full text is on disk by the time the status is handed over.
        /// </summary>
        private void SendResponse(string value)
        {
            StreamWriter responseWriter = new StreamWriter(@"\Response.txt");

            responseWriter.Write(value);
            responseWriter.Close();

            Homepage.RESTResponse(status);
        }

        /// <summary>
        /// Copies each recognised top-level property into its response flag, but only when the
        /// property is a JSON boolean. For example, "Unit": 1 is ignored, and missing properties
        /// keep their defaults.
        /// </summary>
        private void UpdateResponseInformation(JObject response)
        {
            JToken jt = response[localName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    localNameResponse = (bool)jt;
                }
            }

            jt = response[unitName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    unitResponse = (bool)jt;
                }
            }

            jt = response[valueName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    valueResponse = (bool)jt;
                }
            }

            jt = response[valueDomainName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    valueDomainResponse = (bool)jt;
                }
            }

            jt = response[nameName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    nameResponse = (bool)jt;
                }
            }

            jt = response[enumAsIntName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    enumAsIntResponse = (bool)jt;
                }
            }

            jt = response[undefinedName];
            if (jt != null)
            {
                if (jt.Type == JTokenType.Boolean)
                {
                    undefinedResponse = (bool)jt;
                }
            }
        }

        /// <summary>
        /// Array parameters are always refused. Otherwise a parameter is refused only when its
        /// exact, case-sensitive name is in the block table.
        /// </summary>
        private bool AllowedParameters(IParameter parameter)
        {
            if (parameter is IParameterArray)
            {
                return (false);
            }

            if (notAllowedParameters.ContainsKey(parameter.Name) == true)
            {
                return (false); // NotFound
            }
            else
            {
                return (true);
            }
        }

        /// <summary>
        /// Called once from the constructor. It fills the table from notAllowedParameterNames.
        /// </summary>
        private void NotAllowedParameters()
        {
            notAllowedParameters = new Hashtable();

            for (int i = 0; i < notAllowedParameterNames.Length; i++)
            {
                notAllowedParameters.Add(notAllowedParameterNames[i], "");
            }

            return;
        }

        /// <summary>
        /// Called once from the constructor. It fills the table from notAllowedCommandNames.
        /// </summary>
        private void NotAllowedCommands()
        {
            notAllowedCommands = new Hashtable();

            for (int i = 0; i < notAllowedCommandNames.Length; i++)
            {
                notAllowedCommands.Add(notAllowedCommandNames[i], "");
            }

            return;
        }

        /// <summary>
        /// Returns false only for an exact, case-sensitive match in the command block table.
        /// </summary>
        private bool AllowedCommands(string name)
        {
            if (notAllowedCommands.ContainsKey(name) == true)
            {
                return (false); // NotFound
            }
            else
            {
                return (true);
            }
        }

        #region Destructor
        /// <summary>
        /// Suppresses finalization first, then runs the managed shutdown path.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Makes repeated Dispose calls no-ops after the first.
        /// </summary>
        protected bool disposed = false;

        /// <summary>
        /// Only the managed path, with disposing true, clears the loop flag and calls
        /// TerminateREST. The finalizer path just marks the instance as disposed.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    RESTThreadRunning = false;
                    Homepage.TerminateREST();
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Calls Dispose(false), which leaves the worker flag and the Homepage connection
        /// untouched.
        /// </summary>
        ~RESTParser()
        {
            Dispose(false);
        }
        #endregion
    }
}
