// ***********************************************
// * this file is generated                      *
// * please do not modify!                       *
// * HHHHHHHHHHHHTTTTTTTTTTTTTTTTPPPPPPPPPPPPPPPP*
// ***********************************************

using System;
using System.IO;
using PRIROLOR.Platform.Communication;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// generated code based on interface
	/// </summary>
	public class StubIPersistentDataFacade : CERemotingStubBase, IRemotingStub
	{
		/// <summary>
		/// The facade that every case forwards to. The constructor stores the same reference here
		/// and passes it to the base class, so the switch can call IPersistentDataFacade members
		/// directly.
		/// </summary>
		private IPersistentDataFacade obj;

		/// <summary>
		/// invoke methodname with buffers
		/// </summary>
        public override void Invoke(string methodName, byte[] argBuffer, IFormatter formatter, ref byte[] answerBuffer, ref int answerBufferLength)
        {
            // Cleared first, so any call that has no return value and no out parameters answers
            // with a null buffer and a zero length. Only cases that write results replace these
            // values.
            answerBuffer = null;
            answerBufferLength = 0;
            // methodName is the key sent by the caller: property accessors use get_N and set_N,
            // and methods use a bare number. Each case reads its arguments from argBuffer in a
            // fixed order, calls obj, then writes its results in a fixed order. Nothing on the
            // wire labels a field, so key, argument order and answer order must match the packing
            // side exactly. Each case body sits in braces so its locals, such as pos, can reuse
            // the same names.
            switch (methodName)
            {
                // A property getter takes no arguments, so argBuffer is not read; the string value
                // is the whole answer.
                case "get_0":
                    {
                        System.String _propResult = obj.InstrumentName;
                        // The 128-byte array is only a starting buffer. It is passed by ref
                        // together with answerBufferLength to every Write, so the formatter may
                        // replace it, and each written value follows the one before.
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // A setter reads one value from the start of argBuffer and sends no answer;
                // answerBuffer keeps the null set at the top.
                case "set_0":
                    {
				        // pos starts at the front of argBuffer, and every Read advances it through
				        // ref. That is why reads must follow the order in which the caller wrote
				        // the values.
				        int pos = 0;
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.InstrumentName = _value;
                        break;	
                    }
                // Same shape as get_0, but the property is Boolean, so the Boolean Write overload
                // is chosen and the answer holds a single bool.
                case "get_1":
                    {
                        System.Boolean _propResult = obj.MultiUser;
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads a single Boolean at position zero and assigns it to MultiUser; no answer
                // is produced.
                case "set_1":
                    {
				        int pos = 0;
				        System.Boolean _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.MultiUser = _value;
                        break;	
                    }
                // Getter for LastUser; answer is one string.
                case "get_2":
                    {
                        System.String _propResult = obj.LastUser;
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter counterpart of get_2: one string in, nothing out.
                case "set_2":
                    {
				        int pos = 0;
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.LastUser = _value;
                        break;	
                    }
                // Key 3 exists only as a getter. A set_3 request matches no case, reaches the
                // default branch and throws MissingMethodException.
                case "get_3":
                    {
                        System.String _propResult = obj.MainTopDirectoryPath;
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Property keys need not be consecutive. The number after get_ or set_ is matched
                // as text, so get_223 and a bare 223 would be different keys.
                case "get_223":
                    {
                        System.String _propResult = obj.LocationID;
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter for LocationID: one string is read and assigned; no answer.
                case "set_223":
                    {
				        int pos = 0;
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.LocationID = _value;
                        break;	
                    }
                // Bare numeric keys name methods. Here a single Int32 is read and handed to
                // SetAccelerometerCalibratorLevel, with no reply. Case order in the switch does
                // not matter, because string cases are matched by value.
                case "221":
                    {
				        int pos = 0;
				        System.Int32 _transducerLevel;
				        formatter.Read(argBuffer, ref pos, out _transducerLevel);
				        obj.SetAccelerometerCalibratorLevel(_transducerLevel);
                        break;	
                    }
                // Detailed ProjectProjects. It reads the folder string, the device Guid, then the
                // permission string. Nine arrays come back through out parameters, and the
                // directory paths are the return value. The answer writes the out arrays in
                // parameter order and the return value last, so the receiver must read ten arrays
                // in that sequence. Key 86 calls the short overload, which returns only the path
                // array.
                case "222":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        // A Guid is read through the typed Read overload into an object and then
				        // unboxed. If that object is not a boxed Guid the cast throws
				        // InvalidCastException, and a null throws NullReferenceException, before
				        // obj is called.
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean[] _includeSubProjects;
				        System.Boolean[] _includeSnapShots;
				        System.String[] _projectNames;
				        System.Int64[] _projectDates;
				        System.Int64[] _projectTimes;
				        System.Int64[] _lastWriteTimeUTC;
				        System.Int64[] _creationTimeUTC;
				        System.Int64[] _projectSizes;
				        System.Boolean[] _isValidProjects;
				        System.String[] _projectDirectoryPaths = obj.ProjectProjects(_executableFolder, _currentDeviceGuid, _permission, out _includeSubProjects, out _includeSnapShots, out _projectNames, out _projectDates, out _projectTimes, out _lastWriteTimeUTC, out _creationTimeUTC, out _projectSizes, out _isValidProjects);
                        answerBuffer = new byte[128];
                        formatter.Write(_includeSubProjects, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_includeSnapShots, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectNames, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectDates, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectTimes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectSizes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_isValidProjects, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectDirectoryPaths, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Detailed JobJobs. Its request is the same as key 222: folder, device Guid,
                // permission. It returns eight out arrays followed by the job directory paths, in
                // that order. Key 130 is the short overload, which takes a device path instead of
                // a permission and returns only the paths.
                case "224":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean[] _includeReports;
				        System.Boolean[] _includeAnnotations;
				        System.Int64[] _jobDates;
				        System.Int64[] _jobTimes;
				        System.Int64[] _lastWriteTimeUTC;
				        System.Int64[] _creationTimeUTC;
				        System.Int64[] _jobSizes;
				        System.Boolean[] _isValidJobs;
				        System.String[] _jobDirectoryPaths = obj.JobJobs(_executableFolder, _currentDeviceGuid, _permission, out _includeReports, out _includeAnnotations, out _jobDates, out _jobTimes, out _lastWriteTimeUTC, out _creationTimeUTC, out _jobSizes, out _isValidJobs);
                        answerBuffer = new byte[128];
                        formatter.Write(_includeReports, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_includeAnnotations, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_jobDates, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_jobTimes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_jobSizes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_isValidJobs, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_jobDirectoryPaths, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Detailed JobProjectAnnotations, with the same three inputs as 222 and 224. The
                // answer holds six arrays, with the annotation types as Int32 values rather than
                // an enum, then the returned annotation paths last. Key 64 returns just the paths.
                case "225":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64[] _annotationDates;
				        System.Int64[] _annotationTimes;
				        System.Int64[] _lastWriteTimeUTC;
				        System.Int64[] _creationTimeUTC;
				        System.Int64[] _annotationSizes;
				        System.Int32[] _annotationTypes;
				        System.String[] _annotationDirectoryPaths = obj.JobProjectAnnotations(_executableFolder, _currentDeviceGuid, _permission, out _annotationDates, out _annotationTimes, out _lastWriteTimeUTC, out _creationTimeUTC, out _annotationSizes, out _annotationTypes);
                        answerBuffer = new byte[128];
                        formatter.Write(_annotationDates, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_annotationTimes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_annotationSizes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_annotationTypes, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_annotationDirectoryPaths, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Unit preferences come in get/set pairs. The getter reads a unit id string and
                // answers with one Int32. The matching setter, 227, reads the same id followed by
                // the Int32 to store.
                case "226":
                    {
				        int pos = 0;
				        System.String _unitId;
				        formatter.Read(argBuffer, ref pos, out _unitId);
				        System.Int32 _propResult = obj.PreferencesGetVelocityUnit(_unitId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Velocity unit setter: unit id, then Int32 unit; no answer.
                case "227":
                    {
				        int pos = 0;
				        System.String _unitId;
				        formatter.Read(argBuffer, ref pos, out _unitId);
				        System.Int32 _unit;
				        formatter.Read(argBuffer, ref pos, out _unit);
				        obj.PreferencesSetVelocityUnit(_unitId, _unit);
                        break;	
                    }
                // Temperature unit getter, the same layout as 226: id in, Int32 out.
                case "228":
                    {
				        int pos = 0;
				        System.String _unitId;
				        formatter.Read(argBuffer, ref pos, out _unitId);
				        System.Int32 _propResult = obj.PreferencesGetTemperatureUnit(_unitId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Temperature unit setter; its argument order, id then value, matches 227.
                case "229":
                    {
				        int pos = 0;
				        System.String _unitId;
				        formatter.Read(argBuffer, ref pos, out _unitId);
				        System.Int32 _unit;
				        formatter.Read(argBuffer, ref pos, out _unit);
				        obj.PreferencesSetTemperatureUnit(_unitId, _unit);
                        break;	
                    }
                // Length unit getter; one string argument, one Int32 answer.
                case "230":
                    {
				        int pos = 0;
				        System.String _unitId;
				        formatter.Read(argBuffer, ref pos, out _unitId);
				        System.Int32 _propResult = obj.PreferencesGetLengthUnit(_unitId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Length unit setter, completing the three unit pairs 226 to 231.
                case "231":
                    {
				        int pos = 0;
				        System.String _unitId;
				        formatter.Read(argBuffer, ref pos, out _unitId);
				        System.Int32 _unit;
				        formatter.Read(argBuffer, ref pos, out _unit);
				        obj.PreferencesSetLengthUnit(_unitId, _unit);
                        break;	
                    }
                // ExternalPowerType is written as its Int32 value, so the receiver must convert
                // the integer back to the enum itself.
                case "232":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        ExternalPowerType _propResult = obj.PreferencesGetExternalPower(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write((int)_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The enum travels as an Int32 and is cast here without a range check. In C# such
                // a cast accepts any integer, so an unknown number reaches
                // PreferencesSetExternalPower as an unnamed ExternalPowerType value.
                case "233":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _intValue;
				        formatter.Read(argBuffer, ref pos, out _intValue);
				        ExternalPowerType _value = (ExternalPowerType)_intValue;
				        obj.PreferencesSetExternalPower(_settingId, _value);
                        break;	
                    }
                // From here to 246, most preference calls take a settingId string first. Getters
                // answer with one value, and setters append the new value after the id and send no
                // answer.
                case "234":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetServerName(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Server name setter: settingId string, then the name string.
                case "235":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetServerName(_settingId, _value);
                        break;	
                    }
                // Port number getter: answers with an Int32.
                case "236":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetPortNumber(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Port number setter: the Int32 follows the settingId.
                case "237":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetPortNumber(_settingId, _value);
                        break;	
                    }
                // Instance name getter: one string in, one string out.
                case "238":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetInstanceName(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Instance name setter: two strings in, settingId first.
                case "239":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetInstanceName(_settingId, _value);
                        break;	
                    }
                // AutoConnect is sent as an Int32, not a Boolean, in both directions; see 241.
                case "240":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetAutoConnect(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // AutoConnect setter: settingId, then the Int32 value.
                case "241":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetAutoConnect(_settingId, _value);
                        break;	
                    }
                // Datastore retention getter: answers with one Int32.
                case "242":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetDatastoreRetention(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Datastore retention setter, paired with 242.
                case "243":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetDatastoreRetention(_settingId, _value);
                        break;	
                    }
                // Template queries 210 to 212 read the same two strings, template path then
                // application name, and each answers with one value. Here that value is an Int32.
                case "210":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _applicationName;
				        formatter.Read(argBuffer, ref pos, out _applicationName);
				        System.Int32 _propResult = obj.TemplateInstrumentType(_templatePath, _applicationName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same two-string request as 210; the answer is a string.
                case "211":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _applicationName;
				        formatter.Read(argBuffer, ref pos, out _applicationName);
				        System.String _propResult = obj.TemplateEnvVersion(_templatePath, _applicationName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same request layout again, answering with a description string.
                case "212":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _applicationName;
				        formatter.Read(argBuffer, ref pos, out _applicationName);
				        System.String _propResult = obj.TemplateApplicationDescription(_templatePath, _applicationName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Like 210 to 212, but with a third string, the default title, read after the
                // application name.
                case "244":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _applicationName;
				        formatter.Read(argBuffer, ref pos, out _applicationName);
				        System.String _defaultTitle;
				        formatter.Read(argBuffer, ref pos, out _defaultTitle);
				        System.String _propResult = obj.TemplateTitle(_templatePath, _applicationName, _defaultTitle);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Upgrade server getter: settingId in, string out.
                case "245":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetUpgradeServer(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Upgrade server setter: settingId, then the new server string.
                case "246":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetUpgradeServer(_settingId, _value);
                        break;	
                    }
                // Takes no arguments. It answers with six arrays from the out parameters, in
                // parameter order, and the Boolean return value last, after all arrays.
                case "10":
                    {
                        System.String[] _externalDataShare;
				        System.String[] _userName;
				        System.String[] _fileName;
				        System.String[] _path;
				        System.Int64[] _creationTimeUTC;
				        System.Int64[] _lastWriteTimeUTC;
				        System.Boolean _propResult = obj.PersistentDataEvent(out _externalDataShare, out _userName, out _fileName, out _path, out _creationTimeUTC, out _lastWriteTimeUTC);
                        answerBuffer = new byte[128];
                        formatter.Write(_externalDataShare, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_userName, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_fileName, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_path, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments; the answer is the license count as one Int32.
                case "9":
                    {
                        System.Int32 _propResult = obj.LicenseManagementCount();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads one license string and answers with the Boolean result.
                case "8":
                    {
				        int pos = 0;
				        System.String _licenseString;
				        formatter.Read(argBuffer, ref pos, out _licenseString);
				        System.Boolean _propResult = obj.LicenseManagementInstallLicense(_licenseString);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The second argument, _isHardDrive, is read here as an Int32. Case 4 returns a
                // value of the same name as a Boolean, so the two must not be confused on the
                // packing side.
                case "7":
                    {
				        int pos = 0;
				        System.String _licenseString;
				        formatter.Read(argBuffer, ref pos, out _licenseString);
				        System.Int32 _isHardDrive;
				        formatter.Read(argBuffer, ref pos, out _isHardDrive);
				        System.Boolean _propResult = obj.LicenseManagementRemoveLicense(_licenseString, _isHardDrive);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // License string followed by an Int32 silent flag; answers with a Boolean.
                case "6":
                    {
				        int pos = 0;
				        System.String _licenseString;
				        formatter.Read(argBuffer, ref pos, out _licenseString);
				        System.Int32 _silent;
				        formatter.Read(argBuffer, ref pos, out _silent);
				        System.Boolean _propResult = obj.LicenseManagementValid(_licenseString, _silent);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments and no answer; answerBuffer stays null.
                case "5":
                    {
                        obj.LicenseManagementRefresh();
                        break;	
                    }
                // Reads an int index and answers with five values in out-parameter order:
                // description, type, id, Int64 expiration date, and the hard-drive Boolean.
                case "4":
                    {
				        int pos = 0;
				        int _index;
				        formatter.Read(argBuffer, ref pos, out _index);
				        System.String _description;
				        System.Int32 _licenseType;
				        System.String _id;
				        System.Int64 _licenseExpirationDate;
				        System.Boolean _isHardDrive;
				        obj.LicenseManagementIndex(_index, out _description, out _licenseType, out _id, out _licenseExpirationDate, out _isHardDrive);
                        answerBuffer = new byte[128];
                        formatter.Write(_description, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_licenseType, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_id, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_licenseExpirationDate, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_isHardDrive, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Resource management, 161 to 207, mirrors the license calls. This one answers
                // with the count as an Int32 and reads nothing.
                case "161":
                    {
                        System.Int32 _propResult = obj.ResourceManagementCount();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads one file name and answers with the Boolean result.
                case "162":
                    {
				        int pos = 0;
				        System.String _fileName;
				        formatter.Read(argBuffer, ref pos, out _fileName);
				        System.Boolean _propResult = obj.ResourceManagementAddResource(_fileName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // File name, then an Int32 resource type; answers with a Boolean.
                case "163":
                    {
				        int pos = 0;
				        System.String _fileName;
				        formatter.Read(argBuffer, ref pos, out _fileName);
				        System.Int32 _resourceType;
				        formatter.Read(argBuffer, ref pos, out _resourceType);
				        System.Boolean _propResult = obj.ResourceManagementRemoveResource(_fileName, _resourceType);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Resource file name, then an Int32 silent flag, the same layout as license key 6.
                case "164":
                    {
				        int pos = 0;
				        System.String _resourceFileName;
				        formatter.Read(argBuffer, ref pos, out _resourceFileName);
				        System.Int32 _silent;
				        formatter.Read(argBuffer, ref pos, out _silent);
				        System.Boolean _propResult = obj.ResourceManagementValid(_resourceFileName, _silent);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments and no answer.
                case "165":
                    {
                        obj.ResourceManagementRefresh();
                        break;	
                    }
                // Six-value ResourceManagementIndex: description, type, file name, Int64
                // expiration, valid flag and int flags, in that order.
                case "166":
                    {
				        int pos = 0;
				        int _index;
				        formatter.Read(argBuffer, ref pos, out _index);
				        System.String _description;
				        System.Int32 _resourceType;
				        System.String _refFileName;
				        System.Int64 _resourceExpirationDate;
				        System.Boolean _valid;
				        int _flags;
				        obj.ResourceManagementIndex(_index, out _description, out _resourceType, out _refFileName, out _resourceExpirationDate, out _valid, out _flags);
                        answerBuffer = new byte[128];
                        formatter.Write(_description, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_resourceType, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_refFileName, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_resourceExpirationDate, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_valid, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_flags, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The eight-parameter overload of ResourceManagementIndex. It writes the same six
                // values as 166 and then appends alternativeRefFileName last. A receiver therefore
                // reads six values for key 166 and seven for key 178.
                case "178":
                    {
				        int pos = 0;
				        int _index;
				        formatter.Read(argBuffer, ref pos, out _index);
				        System.String _description;
				        System.Int32 _resourceType;
				        System.String _refFileName;
				        System.Int64 _resourceExpirationDate;
				        System.Boolean _valid;
				        int _flags;
				        System.String _alternativeRefFileName;
				        obj.ResourceManagementIndex(_index, out _description, out _resourceType, out _refFileName, out _resourceExpirationDate, out _valid, out _flags, out _alternativeRefFileName);
                        answerBuffer = new byte[128];
                        formatter.Write(_description, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_resourceType, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_refFileName, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_resourceExpirationDate, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_valid, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_flags, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_alternativeRefFileName, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads two file name strings, then an int resource type, and answers with a
                // Boolean.
                case "199":
                    {
				        int pos = 0;
				        System.String _refFileName;
				        formatter.Read(argBuffer, ref pos, out _refFileName);
				        System.String _alternativeRefFileName;
				        formatter.Read(argBuffer, ref pos, out _alternativeRefFileName);
				        int _resourceType;
				        formatter.Read(argBuffer, ref pos, out _resourceType);
				        System.Boolean _propResult = obj.ResourceManagementMoveResourceIn(_refFileName, _alternativeRefFileName, _resourceType);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // File name, then an Int32 type. Unlike 199 there is no alternative name.
                case "200":
                    {
				        int pos = 0;
				        System.String _refFileName;
				        formatter.Read(argBuffer, ref pos, out _refFileName);
				        System.Int32 _resourceType;
				        formatter.Read(argBuffer, ref pos, out _resourceType);
				        System.Boolean _propResult = obj.ResourceManagementMoveResourceOut(_refFileName, _resourceType);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments; answers with an int error code.
                case "201":
                    {
                        int _propResult = obj.ResourceManagementErrorCode();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Parameterless call with no answer.
                case "202":
                    {
                        obj.ResourceManagementCleanUp();
                        break;	
                    }
                // File name, then an int state, in that order; the answer is an Int32.
                case "207":
                    {
				        int pos = 0;
				        System.String _refFileName;
				        formatter.Read(argBuffer, ref pos, out _refFileName);
				        int _state;
				        formatter.Read(argBuffer, ref pos, out _state);
				        System.Int32 _propResult = obj.ResourceManagementResourceState(_refFileName, _state);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments; one string answer.
                case "170":
                    {
                        System.String _propResult = obj.ServiceCode();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No inputs. The two out ints are written hardware id first, then build.
                case "171":
                    {
				        int _hardwareId;
				        int _build;
				        obj.HardwareVersion(out _hardwareId, out _build);
                        answerBuffer = new byte[128];
                        formatter.Write(_hardwareId, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_build, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Three out ints written major, minor, build; no arguments are read.
                case "206":
                    {
				        int _major;
				        int _minor;
				        int _build;
				        obj.WindowsBuildVersion(out _major, out _minor, out _build);
                        answerBuffer = new byte[128];
                        formatter.Write(_major, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_minor, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_build, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads an Int32 ID and answers with the string CreateMicrophone returns. Key 216
                // has the same layout for accelerometers.
                case "214":
                    {
				        int pos = 0;
				        System.Int32 _ID;
				        formatter.Read(argBuffer, ref pos, out _ID);
				        System.String _propResult = obj.CreateMicrophone(_ID);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same layout as 214: Int32 ID in, string out.
                case "216":
                    {
				        int pos = 0;
				        System.Int32 _ID;
				        formatter.Read(argBuffer, ref pos, out _ID);
				        System.String _propResult = obj.CreateAccelerometer(_ID);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments; answers with a string.
                case "217":
                    {
                        System.String _propResult = obj.CreateDirect();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads the transducer folder string, then a Boolean; no answer is sent.
                case "215":
                    {
				        int pos = 0;
				        System.String _transducerFolder;
				        formatter.Read(argBuffer, ref pos, out _transducerFolder);
				        System.Boolean _deleteCalibrator;
				        formatter.Read(argBuffer, ref pos, out _deleteCalibrator);
				        obj.DeleteTransducer(_transducerFolder, _deleteCalibrator);
                        break;	
                    }
                // One path string in and no answer. Key 219 is the accelerometer counterpart.
                case "218":
                    {
				        int pos = 0;
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        obj.SelectMicrophoneCalibrator(_path);
                        break;	
                    }
                // Same one-string layout as 218.
                case "219":
                    {
				        int pos = 0;
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        obj.SelectAccelerometerCalibrator(_path);
                        break;	
                    }
                // One Int32 level, no answer; key 221 does the same for the accelerometer
                // calibrator.
                case "220":
                    {
				        int pos = 0;
				        System.Int32 _transducerLevel;
				        formatter.Read(argBuffer, ref pos, out _transducerLevel);
				        obj.SetMicrophoneCalibratorLevel(_transducerLevel);
                        break;	
                    }
                // First JobProjectAnnotationMoveTo overload. Wire order: folder, original job
                // Guid, original annotation name, new job name, new annotation name, device Guid,
                // permission. Key 43 is the other overload and orders its fields differently, so
                // the two keys cannot share one packing routine.
                case "42":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _originalJobGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _originalJobGuidObject);
				        System.Guid _originalJobGuid = (System.Guid)_originalJobGuidObject;
				        System.String _originalAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _originalAnnotationName);
				        System.String _newJobName;
				        formatter.Read(argBuffer, ref pos, out _newJobName);
				        System.String _newAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _newAnnotationName);
				        object _performedOnDeviceObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _performedOnDeviceObject);
				        System.Guid _performedOnDevice = (System.Guid)_performedOnDeviceObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.JobProjectAnnotationMoveTo(_executableFolder, _originalJobGuid, _originalAnnotationName, _newJobName, _newAnnotationName, _performedOnDevice, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The lock type arrives as an Int32 and is cast to PersistentDataLockType
                // unchecked. The answer writes the new lock Guid first and the Boolean result
                // second, even though the Boolean is the return value.
                case "41":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        System.String _annotationDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _annotationDirectoryPath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int32 _lockTypeValue;
				        formatter.Read(argBuffer, ref pos, out _lockTypeValue);
				        PersistentDataLockType _lockType = (PersistentDataLockType)_lockTypeValue;
				        System.Guid _newLockObject;
				        System.Boolean _propResult = obj.JobProjectAnnotationLock(_executableFolder, _lockObject, _annotationDirectoryPath, _name, _lockType, out _newLockObject);
                        answerBuffer = new byte[128];
                        // A Guid is written through the typed Write overload, matching the typed
                        // Read used for Guid arguments.
                        formatter.Write(typeof(System.Guid), _newLockObject, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Keys 37 to 40 share one request layout: folder, lock Guid, annotation path,
                // name, then an Int64 time. None answer. 40 sets the UTC creation time.
                case "40":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        System.String _annotationDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _annotationDirectoryPath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _creationTime;
				        formatter.Read(argBuffer, ref pos, out _creationTime);
				        obj.JobProjectAnnotationCreationTimeUTC(_executableFolder, _lockObject, _annotationDirectoryPath, _name, _creationTime);
                        break;	
                    }
                // Same layout as 40; sets the non-UTC creation time.
                case "39":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        System.String _annotationDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _annotationDirectoryPath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _creationTime;
				        formatter.Read(argBuffer, ref pos, out _creationTime);
				        obj.JobProjectAnnotationCreationTime(_executableFolder, _lockObject, _annotationDirectoryPath, _name, _creationTime);
                        break;	
                    }
                // Same layout again; sets the UTC last-write time.
                case "38":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        System.String _annotationDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _annotationDirectoryPath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _lastWriteTime;
				        formatter.Read(argBuffer, ref pos, out _lastWriteTime);
				        obj.JobProjectAnnotationLastWriteTimeUTC(_executableFolder, _lockObject, _annotationDirectoryPath, _name, _lastWriteTime);
                        break;	
                    }
                // Same layout; sets the non-UTC last-write time.
                case "37":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        System.String _annotationDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _annotationDirectoryPath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _lastWriteTime;
				        formatter.Read(argBuffer, ref pos, out _lastWriteTime);
				        obj.JobProjectAnnotationLastWriteTime(_executableFolder, _lockObject, _annotationDirectoryPath, _name, _lastWriteTime);
                        break;	
                    }
                // Two strings, template path then name; one string answer.
                case "36":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.String _propResult = obj.TemplatePath(_templatePath, _name);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Template path, then folder name; answers with a string.
                case "35":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _folderName;
				        formatter.Read(argBuffer, ref pos, out _folderName);
				        System.String _propResult = obj.TemplateParentTemplateFolder(_templatePath, _folderName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Three strings: template path, new name, permission. No answer.
                case "34":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _newTemplateName;
				        formatter.Read(argBuffer, ref pos, out _newTemplateName);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        obj.TemplateRename(_templatePath, _newTemplateName, _permission);
                        break;	
                    }
                // Template path, then permission; no answer.
                case "33":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        obj.TemplateDelete(_templatePath, _permission);
                        break;	
                    }
                // Same two-string request as 33; answers with a Boolean.
                case "32":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.TemplateHasAnnotation(_templatePath, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same two-string request; answers with a string array.
                case "31":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String[] _propResult = obj.TemplateCollection(_templatePath, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Template path and permission in. Five Int64 values out, in the order local
                // creation, local last write, UTC creation, UTC last write, size.
                case "30":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _creationTime;
				        System.Int64 _lastWriteTime;
				        System.Int64 _creationTimeUTC;
				        System.Int64 _lastWriteTimeUTC;
				        System.Int64 _size;
				        obj.TemplateInformation(_templatePath, _permission, out _creationTime, out _lastWriteTime, out _creationTimeUTC, out _lastWriteTimeUTC, out _size);
                        answerBuffer = new byte[128];
                        formatter.Write(_creationTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_size, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Begin half of template creation, answering with a string; key 28 is the end
                // half. The stub keeps no state between requests, so any link between the two
                // lives in obj and the caller.
                case "29":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        System.String _parentFolder;
				        formatter.Read(argBuffer, ref pos, out _parentFolder);
				        System.String _newTemplateName;
				        formatter.Read(argBuffer, ref pos, out _newTemplateName);
				        System.String _propResult = obj.TemplateCreateTemplateBegin(_executableFolder, _parentFolder, _newTemplateName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // End half of template creation: folder, then template path; no answer.
                case "28":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        System.String _newTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _newTemplatePath);
				        obj.TemplateCreateTemplateEnd(_executableFolder, _newTemplatePath);
                        break;	
                    }
                // Answering form of TemplateTemplateType: path and application name in, string
                // out. Key 26 is the three-argument overload, which sends no answer.
                case "27":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _applicationName;
				        formatter.Read(argBuffer, ref pos, out _applicationName);
				        System.String _propResult = obj.TemplateTemplateType(_templatePath, _applicationName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Overload of 27 with a third string, the id, and no answer.
                case "26":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _applicationName;
				        formatter.Read(argBuffer, ref pos, out _applicationName);
				        System.String _id;
				        formatter.Read(argBuffer, ref pos, out _id);
				        obj.TemplateTemplateType(_templatePath, _applicationName, _id);
                        break;	
                    }
                // Data path, name, then the Int32 lock type. As in 41, the out lock Guid is
                // written before the Boolean result.
                case "25":
                    {
				        int pos = 0;
				        System.String _dataPath;
				        formatter.Read(argBuffer, ref pos, out _dataPath);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int32 _lockTypeValue;
				        formatter.Read(argBuffer, ref pos, out _lockTypeValue);
				        PersistentDataLockType _lockType = (PersistentDataLockType)_lockTypeValue;
				        System.Guid _lockObject;
				        System.Boolean _propResult = obj.TemplateLock(_dataPath, _name, _lockType, out _lockObject);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _lockObject, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The FileAccess value arrives as an Int32 and is cast unchecked. It is read after
                // the two path strings, and the answer is one string.
                case "24":
                    {
				        int pos = 0;
				        System.String _temporaryPath;
				        formatter.Read(argBuffer, ref pos, out _temporaryPath);
				        System.String _dataPath;
				        formatter.Read(argBuffer, ref pos, out _dataPath);
				        System.Int32 _accessValue;
				        formatter.Read(argBuffer, ref pos, out _accessValue);
				        System.IO.FileAccess _access = (System.IO.FileAccess)_accessValue;
				        string _propResult = obj.TemplateBeginDiskAccess(_temporaryPath, _dataPath, _access);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Closes what 24 opened: temporary path, data path, then the copyChanges Boolean.
                // No answer.
                case "23":
                    {
				        int pos = 0;
				        System.String _temporaryPath;
				        formatter.Read(argBuffer, ref pos, out _temporaryPath);
				        string _dataPath;
				        formatter.Read(argBuffer, ref pos, out _dataPath);
				        System.Boolean _copyChanges;
				        formatter.Read(argBuffer, ref pos, out _copyChanges);
				        obj.TemplateEndDiskAccess(_temporaryPath, _dataPath, _copyChanges);
                        break;	
                    }
                // Five-string TemplateCopyTo: destination folder, destination template folder,
                // source path, subtemplates, permission.
                case "22":
                    {
				        int pos = 0;
				        System.String _destinationExecutableFolder;
				        formatter.Read(argBuffer, ref pos, out _destinationExecutableFolder);
				        System.String _destinationTemplateFolder;
				        formatter.Read(argBuffer, ref pos, out _destinationTemplateFolder);
				        System.String _sourceTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _sourceTemplatePath);
				        System.String _subtemplates;
				        formatter.Read(argBuffer, ref pos, out _subtemplates);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.TemplateCopyTo(_destinationExecutableFolder, _destinationTemplateFolder, _sourceTemplatePath, _subtemplates, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Four-string TemplateCopyTo, with the destination template path first. The string
                // count tells this overload apart from 22 on the obj side, and the key tells it
                // apart on the wire.
                case "21":
                    {
				        int pos = 0;
				        System.String _destinationTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _destinationTemplatePath);
				        System.String _sourceExecutableFolder;
				        formatter.Read(argBuffer, ref pos, out _sourceExecutableFolder);
				        System.String _sourceTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _sourceTemplatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.TemplateCopyTo(_destinationTemplatePath, _sourceExecutableFolder, _sourceTemplatePath, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // TemplateMoveTo with five strings. newTemplateName comes last, after the
                // permission.
                case "20":
                    {
				        int pos = 0;
				        System.String _destinationExecutableFolder;
				        formatter.Read(argBuffer, ref pos, out _destinationExecutableFolder);
				        System.String _destinationTemplateFolder;
				        formatter.Read(argBuffer, ref pos, out _destinationTemplateFolder);
				        System.String _sourceTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _sourceTemplatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _newTemplateName;
				        formatter.Read(argBuffer, ref pos, out _newTemplateName);
				        System.Boolean _propResult = obj.TemplateMoveTo(_destinationExecutableFolder, _destinationTemplateFolder, _sourceTemplatePath, _permission, _newTemplateName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Four-string TemplateMoveTo, the same order as key 21.
                case "19":
                    {
				        int pos = 0;
				        System.String _destinationTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _destinationTemplatePath);
				        System.String _sourceExecutableFolder;
				        formatter.Read(argBuffer, ref pos, out _sourceExecutableFolder);
				        System.String _sourceTemplatePath;
				        formatter.Read(argBuffer, ref pos, out _sourceTemplatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.TemplateMoveTo(_destinationTemplatePath, _sourceExecutableFolder, _sourceTemplatePath, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Template path, then permission; answers with the type name string.
                case "18":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _propResult = obj.TemplateTemplateTypeName(_templatePath, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same call name as 18 with a third string, the new name; no answer.
                case "17":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        obj.TemplateTemplateTypeName(_templatePath, _permission, _name);
                        break;	
                    }
                // Path and permission; answers with a Boolean.
                case "16":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.TemplateIsValid(_templatePath, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Overload of 16 with an extra Boolean read last; no answer.
                case "15":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _isValid;
				        formatter.Read(argBuffer, ref pos, out _isValid);
				        obj.TemplateIsValid(_templatePath, _permission, _isValid);
                        break;	
                    }
                // Keys 11 to 14 share one layout: path, permission, then one Int64 time, with no
                // answer. This one is UTC creation time.
                case "14":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _creationTimeUTC;
				        formatter.Read(argBuffer, ref pos, out _creationTimeUTC);
				        obj.TemplateCreationTimeUTC(_templatePath, _permission, _creationTimeUTC);
                        break;	
                    }
                // Non-UTC creation time, same layout as 14.
                case "13":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _creationTime;
				        formatter.Read(argBuffer, ref pos, out _creationTime);
				        obj.TemplateCreationTime(_templatePath, _permission, _creationTime);
                        break;	
                    }
                // UTC last-write time, same layout.
                case "12":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _lastWriteTimeUTC;
				        formatter.Read(argBuffer, ref pos, out _lastWriteTimeUTC);
				        obj.TemplateLastWriteTimeUTC(_templatePath, _permission, _lastWriteTimeUTC);
                        break;	
                    }
                // Non-UTC last-write time, same layout.
                case "11":
                    {
				        int pos = 0;
				        System.String _templatePath;
				        formatter.Read(argBuffer, ref pos, out _templatePath);
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _lastWriteTime;
				        formatter.Read(argBuffer, ref pos, out _lastWriteTime);
				        obj.TemplateLastWriteTime(_templatePath, _permission, _lastWriteTime);
                        break;	
                    }
                // ProjectCopyTo with six arguments. Wire order: folder, source Guid, source
                // permission, destination permission, destination Guid, new name. Key 75 adds a
                // destination path read last.
                case "74":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _sourceProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _sourceProjectGuidObject);
				        System.Guid _sourceProjectGuid = (System.Guid)_sourceProjectGuidObject;
				        System.String _sourcePermission;
				        formatter.Read(argBuffer, ref pos, out _sourcePermission);
				        System.String _destinationPermission;
				        formatter.Read(argBuffer, ref pos, out _destinationPermission);
				        object _destinationProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _destinationProjectGuidObject);
				        System.Guid _destinationProjectGuid = (System.Guid)_destinationProjectGuidObject;
				        System.String _newProjectName;
				        formatter.Read(argBuffer, ref pos, out _newProjectName);
				        System.Boolean _propResult = obj.ProjectCopyTo(_executableFolder, _sourceProjectGuid, _sourcePermission, _destinationPermission, _destinationProjectGuid, _newProjectName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Seven-argument ProjectMoveTo. It uses the layout of 72 with a destination path
                // string appended at the end.
                case "73":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _sourceProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _sourceProjectGuidObject);
				        System.Guid _sourceProjectGuid = (System.Guid)_sourceProjectGuidObject;
				        System.String _sourcePermission;
				        formatter.Read(argBuffer, ref pos, out _sourcePermission);
				        System.String _destinationPermission;
				        formatter.Read(argBuffer, ref pos, out _destinationPermission);
				        object _destinationProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _destinationProjectGuidObject);
				        System.Guid _destinationProjectGuid = (System.Guid)_destinationProjectGuidObject;
				        System.String _newProjectName;
				        formatter.Read(argBuffer, ref pos, out _newProjectName);
				        System.String _destinationPath;
				        formatter.Read(argBuffer, ref pos, out _destinationPath);
				        System.Boolean _propResult = obj.ProjectMoveTo(_executableFolder, _sourceProjectGuid, _sourcePermission, _destinationPermission, _destinationProjectGuid, _newProjectName, _destinationPath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Six-argument ProjectMoveTo, the same field order as ProjectCopyTo in 74.
                case "72":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _sourceProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _sourceProjectGuidObject);
				        System.Guid _sourceProjectGuid = (System.Guid)_sourceProjectGuidObject;
				        System.String _sourcePermission;
				        formatter.Read(argBuffer, ref pos, out _sourcePermission);
				        System.String _destinationPermission;
				        formatter.Read(argBuffer, ref pos, out _destinationPermission);
				        object _destinationProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _destinationProjectGuidObject);
				        System.Guid _destinationProjectGuid = (System.Guid)_destinationProjectGuidObject;
				        System.String _newProjectName;
				        formatter.Read(argBuffer, ref pos, out _newProjectName);
				        System.Boolean _propResult = obj.ProjectMoveTo(_executableFolder, _sourceProjectGuid, _sourcePermission, _destinationPermission, _destinationProjectGuid, _newProjectName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Folder, project Guid, permission; no answer.
                case "71":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        obj.ProjectCreateProjectEnd(_executableFolder, _projectGuid, _permission);
                        break;	
                    }
                // Same three inputs as 71; answers with a Boolean.
                case "70":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.ProjectIsValid(_executableFolder, _projectGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Overload of 70 with a Boolean read after the permission; nothing is returned.
                case "69":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _isValid;
				        formatter.Read(argBuffer, ref pos, out _isValid);
				        obj.ProjectIsValid(_executableFolder, _projectGuid, _permission, _isValid);
                        break;	
                    }
                // Folder, Guid, permission, then the new name; no answer.
                case "68":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _newProjectName;
				        formatter.Read(argBuffer, ref pos, out _newProjectName);
				        obj.JobProjectRename(_executableFolder, _projectGuid, _permission, _newProjectName);
                        break;	
                    }
                // Same three inputs; answers with an Int64.
                case "67":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _propResult = obj.JobProjectSize(_executableFolder, _projectGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same three inputs. Two out strings are written parent job path first, then name.
                case "66":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _parentJobPath;
				        System.String _name;
				        obj.JobProjectParentJob(_executableFolder, _projectGuid, _permission, out _parentJobPath, out _name);
                        answerBuffer = new byte[128];
                        formatter.Write(_parentJobPath, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_name, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same three inputs; no answer.
                case "65":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        obj.JobProjectDelete(_executableFolder, _projectGuid, _permission);
                        break;	
                    }
                // Short JobProjectAnnotations: same three inputs, answering with one string array.
                // See 225 for the detailed form.
                case "64":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String[] _propResult = obj.JobProjectAnnotations(_executableFolder, _projectGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same three inputs; answers with a Boolean.
                case "63":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.JobProjectHasAnnotations(_executableFolder, _projectGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same three inputs. Ten out values are written in parameter order: name, hidden
                // flag, template name, annotation array, four Int64 times, Int64 size, and the
                // valid flag.
                case "62":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _projectName;
				        System.Boolean _isHidden;
				        System.String _templateName;
				        System.String[] _annotations;
				        System.Int64 _creationTime;
				        System.Int64 _creationTimeUTC;
				        System.Int64 _lastWriteTime;
				        System.Int64 _lastWriteTimeUTC;
				        System.Int64 _projectSize;
				        System.Boolean _isValid;
				        obj.JobProjectInformation(_executableFolder, _projectGuid, _permission, out _projectName, out _isHidden, out _templateName, out _annotations, out _creationTime, out _creationTimeUTC, out _lastWriteTime, out _lastWriteTimeUTC, out _projectSize, out _isValid);
                        answerBuffer = new byte[128];
                        formatter.Write(_projectName, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_isHidden, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_templateName, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_annotations, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectSize, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_isValid, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Six out values: projectTime is written before projectDate, then last write, UTC
                // last write, creation time and the valid flag.
                case "61":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _projectTime;
				        System.Int64 _projectDate;
				        System.Int64 _lastWriteTime;
				        System.Int64 _lastWriteTimeUTC;
				        System.Int64 _creationTime;
				        System.Boolean _isValid;
				        obj.JobProjectUpdateInformation(_executableFolder, _projectGuid, _permission, out _projectTime, out _projectDate, out _lastWriteTime, out _lastWriteTimeUTC, out _creationTime, out _isValid);
                        answerBuffer = new byte[128];
                        formatter.Write(_projectTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_projectDate, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_isValid, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same three inputs; Boolean answer.
                case "60":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _propResult = obj.JobProjectIsHidden(_executableFolder, _projectGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The first string is a temporary path, not a folder. Then come the project Guid,
                // the data path, and the FileAccess sent as Int32. The answer is a string.
                case "59":
                    {
				        int pos = 0;
				        System.String _temporaryPath;
				        formatter.Read(argBuffer, ref pos, out _temporaryPath);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _dataPath;
				        formatter.Read(argBuffer, ref pos, out _dataPath);
				        System.Int32 _accessValue;
				        formatter.Read(argBuffer, ref pos, out _accessValue);
				        System.IO.FileAccess _access = (System.IO.FileAccess)_accessValue;
				        System.String _propResult = obj.JobProjectBeginDiskAccess(_temporaryPath, _projectGuid, _dataPath, _access);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Closes what 59 opened: temporary path, Guid, permission, then the copyChanges
                // Boolean. No answer.
                case "58":
                    {
				        int pos = 0;
				        System.String _temporaryPath;
				        formatter.Read(argBuffer, ref pos, out _temporaryPath);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Boolean _copyChanges;
				        formatter.Read(argBuffer, ref pos, out _copyChanges);
				        obj.JobProjectEndDiskAccess(_temporaryPath, _projectGuid, _permission, _copyChanges);
                        break;	
                    }
                // Folder, Guid, permission, Int32 lock type. As in the other lock calls, the out
                // Guid is written before the Boolean.
                case "57":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int32 _lockTypeValue;
				        formatter.Read(argBuffer, ref pos, out _lockTypeValue);
				        PersistentDataLockType _lockType = (PersistentDataLockType)_lockTypeValue;
				        System.Guid _lockObject;
				        System.Boolean _propResult = obj.JobProjectLock(_executableFolder, _projectGuid, _permission, _lockType, out _lockObject);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _lockObject, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Reads only a lock Guid; no answer.
                case "56":
                    {
				        int pos = 0;
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        obj.LockObjectFinalize(_lockObject);
                        break;	
                    }
                // Same single-Guid request as 56; no answer.
                case "55":
                    {
				        int pos = 0;
				        object _lockObjectObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _lockObjectObject);
				        System.Guid _lockObject = (System.Guid)_lockObjectObject;
				        obj.LockObjectUnlock(_lockObject);
                        break;	
                    }
                // Keys 51 to 54 share a layout: folder, Guid, permission, then one Int64 passed as
                // the time; no answer. This one calls JobProjectCreationTime.
                case "54":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _projectDate;
				        formatter.Read(argBuffer, ref pos, out _projectDate);
				        obj.JobProjectCreationTime(_executableFolder, _projectGuid, _permission, _projectDate);
                        break;	
                    }
                // Same layout; calls the UTC creation-time setter.
                case "53":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _lastProjectTimeUTC;
				        formatter.Read(argBuffer, ref pos, out _lastProjectTimeUTC);
				        obj.JobProjectCreationTimeUTC(_executableFolder, _projectGuid, _permission, _lastProjectTimeUTC);
                        break;	
                    }
                // Same layout; non-UTC last-write time.
                case "52":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _lastProjectTime;
				        formatter.Read(argBuffer, ref pos, out _lastProjectTime);
				        obj.JobProjectLastWriteTime(_executableFolder, _projectGuid, _permission, _lastProjectTime);
                        break;	
                    }
                // Same layout; UTC last-write time.
                case "51":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.Int64 _lastProjectTimeUTC;
				        formatter.Read(argBuffer, ref pos, out _lastProjectTimeUTC);
				        obj.JobProjectLastWriteTimeUTC(_executableFolder, _projectGuid, _permission, _lastProjectTimeUTC);
                        break;	
                    }
                // Folder, Guid, permission, annotation name; answers with an Int64.
                case "50":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _propResult = obj.JobProjectAnnotationType(_executableFolder, _projectGuid, _permission, _name);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Annotation rename: the current name is read before the new name.
                case "49":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.String _newName;
				        formatter.Read(argBuffer, ref pos, out _newName);
				        obj.JobProjectAnnotationRename(_executableFolder, _projectGuid, _permission, _name, _newName);
                        break;	
                    }
                // Same four inputs as 50; Int64 answer.
                case "48":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _propResult = obj.JobProjectAnnotationSize(_executableFolder, _projectGuid, _permission, _name);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same four inputs; no answer.
                case "47":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        obj.JobProjectAnnotationDelete(_executableFolder, _projectGuid, _permission, _name);
                        break;	
                    }
                // Six out values. The PersistentDataAnnotationType is written as its int value, so
                // the receiver casts it back.
                case "46":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _projectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _projectGuidObject);
				        System.Guid _projectGuid = (System.Guid)_projectGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int64 _creationTime;
				        System.Int64 _creationTimeUTC;
				        System.Int64 _lastWriteTime;
				        System.Int64 _lastWriteTimeUTC;
				        System.Int64 _annotationSize;
				        PersistentDataAnnotationType _annotationType;
				        obj.JobProjectAnnotationInformation(_executableFolder, _projectGuid, _permission, _name, out _creationTime, out _creationTimeUTC, out _lastWriteTime, out _lastWriteTimeUTC, out _annotationSize, out _annotationType);
                        answerBuffer = new byte[128];
                        formatter.Write(_creationTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_creationTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTime, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_lastWriteTimeUTC, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_annotationSize, ref answerBuffer, ref answerBufferLength);
                        formatter.Write((int)_annotationType, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Eight-argument JobProjectAnnotationCopyTo. It has the layout of 44 plus a
                // destination folder string read last.
                case "45":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _sourceProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _sourceProjectGuidObject);
				        System.Guid _sourceProjectGuid = (System.Guid)_sourceProjectGuidObject;
				        System.String _sourcePermission;
				        formatter.Read(argBuffer, ref pos, out _sourcePermission);
				        System.String _sourceAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _sourceAnnotationName);
				        System.String _destinationPermission;
				        formatter.Read(argBuffer, ref pos, out _destinationPermission);
				        object _destinationProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _destinationProjectGuidObject);
				        System.Guid _destinationProjectGuid = (System.Guid)_destinationProjectGuidObject;
				        System.String _destinationAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _destinationAnnotationName);
				        System.String _destinationFolder;
				        formatter.Read(argBuffer, ref pos, out _destinationFolder);
				        System.Boolean _propResult = obj.JobProjectAnnotationCopyTo(_executableFolder, _sourceProjectGuid, _sourcePermission, _sourceAnnotationName, _destinationPermission, _destinationProjectGuid, _destinationAnnotationName, _destinationFolder);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Source folder, source Guid, source permission and source name come first, then
                // destination permission, destination Guid and destination name.
                case "44":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _sourceProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _sourceProjectGuidObject);
				        System.Guid _sourceProjectGuid = (System.Guid)_sourceProjectGuidObject;
				        System.String _sourcePermission;
				        formatter.Read(argBuffer, ref pos, out _sourcePermission);
				        System.String _sourceAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _sourceAnnotationName);
				        System.String _destinationPermission;
				        formatter.Read(argBuffer, ref pos, out _destinationPermission);
				        object _destinationProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _destinationProjectGuidObject);
				        System.Guid _destinationProjectGuid = (System.Guid)_destinationProjectGuidObject;
				        System.String _destinationAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _destinationAnnotationName);
				        System.Boolean _propResult = obj.JobProjectAnnotationCopyTo(_executableFolder, _sourceProjectGuid, _sourcePermission, _sourceAnnotationName, _destinationPermission, _destinationProjectGuid, _destinationAnnotationName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Second JobProjectAnnotationMoveTo overload. Both permissions come before the new
                // Guid, and the new job name is last, unlike key 42.
                case "43":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _originalJobGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _originalJobGuidObject);
				        System.Guid _originalJobGuid = (System.Guid)_originalJobGuidObject;
				        System.String _originalAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _originalAnnotationName);
				        System.String _originalPermission;
				        formatter.Read(argBuffer, ref pos, out _originalPermission);
				        System.String _newPermission;
				        formatter.Read(argBuffer, ref pos, out _newPermission);
				        object _newJobGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _newJobGuidObject);
				        System.Guid _newJobGuid = (System.Guid)_newJobGuidObject;
				        System.String _newAnnotationName;
				        formatter.Read(argBuffer, ref pos, out _newAnnotationName);
				        System.String _newJobName;
				        formatter.Read(argBuffer, ref pos, out _newJobName);
				        System.Boolean _propResult = obj.JobProjectAnnotationMoveTo(_executableFolder, _originalJobGuid, _originalAnnotationName, _originalPermission, _newPermission, _newJobGuid, _newAnnotationName, _newJobName);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Time zone index setter, settingId then Int32; its getter is key 101.
                case "100":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetTimeZoneIndex(_settingId, _value);
                        break;	
                    }
                // Keyboard getter: one settingId, one Int32 answer.
                case "99":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetKeyboard(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Keyboard setter, paired with 99.
                case "98":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetKeyboard(_settingId, _value);
                        break;	
                    }
                // Headphone output getter: Int32 answer.
                case "97":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetHeadphoneOutput(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Headphone output setter.
                case "96":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetHeadphoneOutput(_settingId, _value);
                        break;	
                    }
                // Automatic gain control is an Int32 setting; see 172 for the setter.
                case "173":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetHeadphoneAutomaticGainControl(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter for 173: settingId, then Int32.
                case "172":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetHeadphoneAutomaticGainControl(_settingId, _value);
                        break;	
                    }
                // Headphone gain values are Single in both directions, so they use the float Read
                // and Write overloads.
                case "95":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetHeadphoneGainAnnotation(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter for 95: settingId, then Single.
                case "94":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetHeadphoneGainAnnotation(_settingId, _value);
                        break;	
                    }
                // Input gain getter, Single answer.
                case "93":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetHeadphoneGainInput(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Input gain setter, Single value after the id.
                case "92":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetHeadphoneGainInput(_settingId, _value);
                        break;	
                    }
                // Two strings, folder then preferences; Boolean answer.
                case "203":
                    {
				        int pos = 0;
				        System.String _nonGuiFolder;
				        formatter.Read(argBuffer, ref pos, out _nonGuiFolder);
				        System.String _preferences;
				        formatter.Read(argBuffer, ref pos, out _preferences);
				        System.Boolean _propResult = obj.PreferencesCopyTo(_nonGuiFolder, _preferences);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Preferences string, then FileAccess sent as Int32 and cast unchecked; string
                // answer.
                case "204":
                    {
				        int pos = 0;
				        System.String _preferences;
				        formatter.Read(argBuffer, ref pos, out _preferences);
				        System.Int32 _accessValue;
				        formatter.Read(argBuffer, ref pos, out _accessValue);
				        System.IO.FileAccess _access = (System.IO.FileAccess)_accessValue;
				        string _propResult = obj.PreferencesBeginDiskAccess(_preferences, _access);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Closes what 204 opened: preferences string, then the copyChanges Boolean. No
                // answer.
                case "205":
                    {
				        int pos = 0;
				        System.String _preferences;
				        formatter.Read(argBuffer, ref pos, out _preferences);
				        System.Boolean _copyChanges;
				        formatter.Read(argBuffer, ref pos, out _copyChanges);
				        obj.PreferencesEndDiskAccess(_preferences, _copyChanges);
                        break;	
                    }
                // settingId in; answers with the last project path.
                case "91":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.ProjectLastProjectPath(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Answers with a Guid through the typed Write.
                case "90":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Guid _propResult = obj.ProjectLastProjectDeviceGuid(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Folder, device Guid, permission, project path; string answer.
                case "89":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        System.String _propResult = obj.ProjectGetProject(_executableFolder, _currentDeviceGuid, _permission, _projectDirectoryPath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same layout as 89, with the function project path as the fourth string.
                case "88":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _functionProjectPath;
				        formatter.Read(argBuffer, ref pos, out _functionProjectPath);
				        System.String _propResult = obj.ProjectCreateProject(_executableFolder, _currentDeviceGuid, _permission, _functionProjectPath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same layout again; the fourth string is a reference path.
                case "213":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _referencePath;
				        formatter.Read(argBuffer, ref pos, out _referencePath);
				        System.String _propResult = obj.ProjectCreateFunctionProject(_executableFolder, _currentDeviceGuid, _permission, _referencePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Layout of 89 plus a hidden Boolean read last.
                case "87":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        System.Boolean _hidden;
				        formatter.Read(argBuffer, ref pos, out _hidden);
				        System.String _propResult = obj.ProjectCreateProjectHidden(_executableFolder, _currentDeviceGuid, _permission, _projectDirectoryPath, _hidden);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Short ProjectProjects: folder, Guid, permission; answers only with the string
                // array.
                case "86":
                    {
				        int pos = 0;
				        System.String _folder;
				        formatter.Read(argBuffer, ref pos, out _folder);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String[] _propResult = obj.ProjectProjects(_folder, _currentDeviceGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Project path, Guid, permission; string answer. Key 84 is the setter form with a
                // name appended.
                case "85":
                    {
				        int pos = 0;
				        System.String _projectPath;
				        formatter.Read(argBuffer, ref pos, out _projectPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _propResult = obj.ProjectTemplateTypeName(_projectPath, _currentDeviceGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Overload of 85 with a fourth string; no answer.
                case "84":
                    {
				        int pos = 0;
				        System.String _currentProjectPath;
				        formatter.Read(argBuffer, ref pos, out _currentProjectPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        obj.ProjectTemplateTypeName(_currentProjectPath, _currentDeviceGuid, _permission, _name);
                        break;	
                    }
                // Getter form, same three inputs as 85.
                case "83":
                    {
				        int pos = 0;
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _propResult = obj.ProjectTemplateName(_projectDirectoryPath, _currentDeviceGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter form of 83, name read last.
                case "82":
                    {
				        int pos = 0;
				        System.String _currentProjectPath;
				        formatter.Read(argBuffer, ref pos, out _currentProjectPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        obj.ProjectTemplateName(_currentProjectPath, _currentDeviceGuid, _permission, _name);
                        break;	
                    }
                // Getter: string answer.
                case "81":
                    {
				        int pos = 0;
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _propResult = obj.ProjectTemplateType(_projectDirectoryPath, _currentDeviceGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter form of 81, the id read last.
                case "80":
                    {
				        int pos = 0;
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _id;
				        formatter.Read(argBuffer, ref pos, out _id);
				        obj.ProjectTemplateType(_projectDirectoryPath, _currentDeviceGuid, _permission, _id);
                        break;	
                    }
                // Getter: answers with the version string.
                case "79":
                    {
				        int pos = 0;
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _propResult = obj.ProjectTemplateTypeVersion(_projectDirectoryPath, _currentDeviceGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter form of 79, the version read last.
                case "78":
                    {
				        int pos = 0;
				        System.String _projectDirectoryPath;
				        formatter.Read(argBuffer, ref pos, out _projectDirectoryPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _version;
				        formatter.Read(argBuffer, ref pos, out _version);
				        obj.ProjectTemplateTypeVersion(_projectDirectoryPath, _currentDeviceGuid, _permission, _version);
                        break;	
                    }
                // Getter: answers with the template path.
                case "77":
                    {
				        int pos = 0;
				        System.String _currentProjectPath;
				        formatter.Read(argBuffer, ref pos, out _currentProjectPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _propResult = obj.ProjectTemplatePath(_currentProjectPath, _currentDeviceGuid, _permission);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter form of 77, the path read last.
                case "76":
                    {
				        int pos = 0;
				        System.String _currentProjectPath;
				        formatter.Read(argBuffer, ref pos, out _currentProjectPath);
				        object _currentDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _currentDeviceGuidObject);
				        System.Guid _currentDeviceGuid = (System.Guid)_currentDeviceGuidObject;
				        System.String _permission;
				        formatter.Read(argBuffer, ref pos, out _permission);
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        obj.ProjectTemplatePath(_currentProjectPath, _currentDeviceGuid, _permission, _path);
                        break;	
                    }
                // Seven-argument ProjectCopyTo: the layout of 74 plus a destination path string.
                case "75":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _sourceProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _sourceProjectGuidObject);
				        System.Guid _sourceProjectGuid = (System.Guid)_sourceProjectGuidObject;
				        System.String _sourcePermission;
				        formatter.Read(argBuffer, ref pos, out _sourcePermission);
				        System.String _destinationPermission;
				        formatter.Read(argBuffer, ref pos, out _destinationPermission);
				        object _destinationProjectGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _destinationProjectGuidObject);
				        System.Guid _destinationProjectGuid = (System.Guid)_destinationProjectGuidObject;
				        System.String _newProjectName;
				        formatter.Read(argBuffer, ref pos, out _newProjectName);
				        System.String _destinationPath;
				        formatter.Read(argBuffer, ref pos, out _destinationPath);
				        System.Boolean _propResult = obj.ProjectCopyTo(_executableFolder, _sourceProjectGuid, _sourcePermission, _destinationPermission, _destinationProjectGuid, _newProjectName, _destinationPath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Compressed gain is a Single setting; key 184 sets it.
                case "183":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetHeadphoneCompressedGain(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Setter for 183: settingId, then Single.
                case "184":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetHeadphoneCompressedGain(_settingId, _value);
                        break;	
                    }
                // Modem enable is carried as an Int32.
                case "185":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetModemEnable(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Modem enable setter.
                case "186":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetModemEnable(_settingId, _value);
                        break;	
                    }
                // Modem init string getter.
                case "208":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetModemInit(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Modem init string setter: two strings.
                case "209":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetModemInit(_settingId, _value);
                        break;	
                    }
                // Number of decimals, Int32 answer.
                case "187":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetNoOfDecimals(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Number of decimals setter.
                case "188":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetNoOfDecimals(_settingId, _value);
                        break;	
                    }
                // Printer used, Int32 answer.
                case "189":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetPrinterUsed(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Printer used setter.
                case "190":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetPrinterUsed(_settingId, _value);
                        break;	
                    }
                // Print size and margins, keys 191 to 198, are Single values, matching the Single
                // parameters in PreferencesParameterCollection.
                case "191":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetPrintHeight(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Print height setter.
                case "192":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetPrintHeight(_settingId, _value);
                        break;	
                    }
                // Left margin getter.
                case "193":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetPrintLeftMargin(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Left margin setter.
                case "194":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetPrintLeftMargin(_settingId, _value);
                        break;	
                    }
                // Top margin getter.
                case "195":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetPrintTopMargin(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Top margin setter.
                case "196":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetPrintTopMargin(_settingId, _value);
                        break;	
                    }
                // Print width getter.
                case "197":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _propResult = obj.PreferencesGetPrintWidth(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Print width setter.
                case "198":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Single _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetPrintWidth(_settingId, _value);
                        break;	
                    }
                // Color scheme getter, Int32.
                case "114":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetColorScheme(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Color scheme setter.
                case "113":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetColorScheme(_settingId, _value);
                        break;	
                    }
                // UI language getter, string.
                case "112":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetUILanguage(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // UI language setter.
                case "111":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetUILanguage(_settingId, _value);
                        break;	
                    }
                // Back light on intensity getter, Int32.
                case "110":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetBackLightOnIntensity(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Back light on intensity setter.
                case "109":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetBackLightOnIntensity(_settingId, _value);
                        break;	
                    }
                // Reads settingId and a name string; answers with an Int32.
                case "108":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int32 _propResult = obj.PreferencesGetIntensitiesKeysBackLight(_settingId, _name);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same two-string request as 108, for the traffic light intensity.
                case "107":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int32 _propResult = obj.PreferencesGetIntensitiesTrafficLight(_settingId, _name);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Decimal point getter, string.
                case "106":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetDecimalPoint(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Decimal point setter.
                case "105":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetDecimalPoint(_settingId, _value);
                        break;	
                    }
                // One call sets both intensities. Order: settingId, name, key back light Int32,
                // traffic light Int32. The getters are split into 107 and 108.
                case "104":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Int32 _keysBackLight;
				        formatter.Read(argBuffer, ref pos, out _keysBackLight);
				        System.Int32 _trafficLight;
				        formatter.Read(argBuffer, ref pos, out _trafficLight);
				        obj.PreferencesSetIntensities(_settingId, _name, _keysBackLight, _trafficLight);
                        break;	
                    }
                // Date separator getter.
                case "103":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetDateSeparator(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Date separator setter.
                case "102":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetDateSeparator(_settingId, _value);
                        break;	
                    }
                // Time zone index getter, the partner of 100.
                case "101":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetTimeZoneIndex(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // One name string in, one string out.
                case "138":
                    {
				        int pos = 0;
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.String _propResult = obj.UserName(_name);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Name, then parent Guid; answers with an Int64. Key 136 has the same layout.
                case "137":
                    {
				        int pos = 0;
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        object _parentObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _parentObject);
				        System.Guid _parent = (System.Guid)_parentObject;
				        System.Int64 _propResult = obj.UserAvailableSpace(_name, _parent);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same layout as 137, with an Int64 answer.
                case "136":
                    {
				        int pos = 0;
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        object _parentObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _parentObject);
				        System.Guid _parent = (System.Guid)_parentObject;
				        System.Int64 _propResult = obj.UserTotalSpace(_name, _parent);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Data path, then the Int32 lock type. The out lock Guid is written before the
                // Boolean.
                case "135":
                    {
				        int pos = 0;
				        System.String _dataPath;
				        formatter.Read(argBuffer, ref pos, out _dataPath);
				        System.Int32 _lockTypeValue;
				        formatter.Read(argBuffer, ref pos, out _lockTypeValue);
				        PersistentDataLockType _lockType = (PersistentDataLockType)_lockTypeValue;
				        System.Guid _lockObject;
				        System.Boolean _propResult = obj.UserLock(_dataPath, _lockType, out _lockObject);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _lockObject, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Like 135, with a device Guid between the path and the lock type.
                case "134":
                    {
				        int pos = 0;
				        System.String _dataPath;
				        formatter.Read(argBuffer, ref pos, out _dataPath);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.Int32 _lockTypeValue;
				        formatter.Read(argBuffer, ref pos, out _lockTypeValue);
				        PersistentDataLockType _lockType = (PersistentDataLockType)_lockTypeValue;
				        System.Guid _lockObject;
				        System.Boolean _propResult = obj.UserDeviceLock(_dataPath, _deviceGuid, _lockType, out _lockObject);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _lockObject, ref answerBuffer, ref answerBufferLength);
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Folder, then device Guid; Boolean answer.
                case "133":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.Boolean _propResult = obj.UserDeviceIsReadOnly(_executableFolder, _deviceGuid);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same layout as 133.
                case "132":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.Boolean _propResult = obj.UserDeviceIsValid(_executableFolder, _deviceGuid);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Folder, device Guid, job name, device path; string answer.
                case "131":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _jobName;
				        formatter.Read(argBuffer, ref pos, out _jobName);
				        System.String _devicePath;
				        formatter.Read(argBuffer, ref pos, out _devicePath);
				        System.String _propResult = obj.JobCreateJob(_executableFolder, _deviceGuid, _jobName, _devicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Short JobJobs: folder, Guid, device path; only the string array is returned. See
                // 224 for the detailed overload.
                case "130":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _devicePath;
				        formatter.Read(argBuffer, ref pos, out _devicePath);
				        System.String[] _propResult = obj.JobJobs(_executableFolder, _deviceGuid, _devicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Folder, device Guid, original job path, relative device path; string answer.
                case "129":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _originalJobPath;
				        formatter.Read(argBuffer, ref pos, out _originalJobPath);
				        System.String _originalRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _originalRelativeDevicePath);
				        System.String _propResult = obj.JobGetJob(_executableFolder, _deviceGuid, _originalJobPath, _originalRelativeDevicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Seven-argument JobCopyTo. It carries the new job name between the new device
                // Guid and the new relative path; key 127 omits it.
                case "128":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _originalDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _originalDeviceGuidObject);
				        System.Guid _originalDeviceGuid = (System.Guid)_originalDeviceGuidObject;
				        System.String _originalJobPath;
				        formatter.Read(argBuffer, ref pos, out _originalJobPath);
				        System.String _originalRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _originalRelativeDevicePath);
				        object _newDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _newDeviceGuidObject);
				        System.Guid _newDeviceGuid = (System.Guid)_newDeviceGuidObject;
				        System.String _newJobName;
				        formatter.Read(argBuffer, ref pos, out _newJobName);
				        System.String _newRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _newRelativeDevicePath);
				        System.Boolean _propResult = obj.JobCopyTo(_executableFolder, _originalDeviceGuid, _originalJobPath, _originalRelativeDevicePath, _newDeviceGuid, _newJobName, _newRelativeDevicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Six-argument JobCopyTo, with no new job name.
                case "127":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _originalDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _originalDeviceGuidObject);
				        System.Guid _originalDeviceGuid = (System.Guid)_originalDeviceGuidObject;
				        System.String _originalJobName;
				        formatter.Read(argBuffer, ref pos, out _originalJobName);
				        System.String _originalRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _originalRelativeDevicePath);
				        object _newDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _newDeviceGuidObject);
				        System.Guid _newDeviceGuid = (System.Guid)_newDeviceGuidObject;
				        System.String _newRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _newRelativeDevicePath);
				        System.Boolean _propResult = obj.JobCopyTo(_executableFolder, _originalDeviceGuid, _originalJobName, _originalRelativeDevicePath, _newDeviceGuid, _newRelativeDevicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Seven-argument JobMoveTo, with the same field order as 128.
                case "126":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _originalDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _originalDeviceGuidObject);
				        System.Guid _originalDeviceGuid = (System.Guid)_originalDeviceGuidObject;
				        System.String _originalJobPath;
				        formatter.Read(argBuffer, ref pos, out _originalJobPath);
				        System.String _originalRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _originalRelativeDevicePath);
				        object _newDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _newDeviceGuidObject);
				        System.Guid _newDeviceGuid = (System.Guid)_newDeviceGuidObject;
				        System.String _newJobName;
				        formatter.Read(argBuffer, ref pos, out _newJobName);
				        System.String _newRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _newRelativeDevicePath);
				        System.Boolean _propResult = obj.JobMoveTo(_executableFolder, _originalDeviceGuid, _originalJobPath, _originalRelativeDevicePath, _newDeviceGuid, _newJobName, _newRelativeDevicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Six-argument JobMoveTo, with the same field order as 127.
                case "125":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _originalDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _originalDeviceGuidObject);
				        System.Guid _originalDeviceGuid = (System.Guid)_originalDeviceGuidObject;
				        System.String _originalJobName;
				        formatter.Read(argBuffer, ref pos, out _originalJobName);
				        System.String _originalRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _originalRelativeDevicePath);
				        object _newDeviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _newDeviceGuidObject);
				        System.Guid _newDeviceGuid = (System.Guid)_newDeviceGuidObject;
				        System.String _newRelativeDevicePath;
				        formatter.Read(argBuffer, ref pos, out _newRelativeDevicePath);
				        System.Boolean _propResult = obj.JobMoveTo(_executableFolder, _originalDeviceGuid, _originalJobName, _originalRelativeDevicePath, _newDeviceGuid, _newRelativeDevicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Folder, device Guid, job path; Boolean answer.
                case "174":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _jobPath;
				        formatter.Read(argBuffer, ref pos, out _jobPath);
				        System.Boolean _propResult = obj.JobIsValid(_executableFolder, _deviceGuid, _jobPath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Overload of 174 with a silent Boolean read last; no answer.
                case "175":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _jobPath;
				        formatter.Read(argBuffer, ref pos, out _jobPath);
				        System.Boolean _silent;
				        formatter.Read(argBuffer, ref pos, out _silent);
				        obj.JobIsValid(_executableFolder, _deviceGuid, _jobPath, _silent);
                        break;	
                    }
                // Begin half of job creation, with the same four inputs as 131. It answers with a
                // string, and key 177 is the end half.
                case "176":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _jobName;
				        formatter.Read(argBuffer, ref pos, out _jobName);
				        System.String _devicePath;
				        formatter.Read(argBuffer, ref pos, out _devicePath);
				        System.String _propResult = obj.JobCreateJobBegin(_executableFolder, _deviceGuid, _jobName, _devicePath);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // End half: folder, Guid, device path; no answer.
                case "177":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        object _deviceGuidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _deviceGuidObject);
				        System.Guid _deviceGuid = (System.Guid)_deviceGuidObject;
				        System.String _devicePath;
				        formatter.Read(argBuffer, ref pos, out _devicePath);
				        obj.JobCreateJobEnd(_executableFolder, _deviceGuid, _devicePath);
                        break;	
                    }
                // Turn-off delay getter, Int32.
                case "124":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetTurnOffAfter(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Turn-off delay setter.
                case "123":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetTurnOffAfter(_settingId, _value);
                        break;	
                    }
                // Back light dim getter.
                case "122":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetBackLightDim(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Back light dim setter.
                case "121":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetBackLightDim(_settingId, _value);
                        break;	
                    }
                // Back light dim period getter.
                case "120":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _propResult = obj.PreferencesGetBackLightDimPeriod(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Back light dim period setter.
                case "119":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetBackLightDimPeriod(_settingId, _value);
                        break;	
                    }
                // Date-time format getter, string.
                case "118":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetDateTimeFormat(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Date-time format setter.
                case "117":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetDateTimeFormat(_settingId, _value);
                        break;	
                    }
                // Project prefix getter.
                case "116":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetProjectPrefix(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Project prefix setter.
                case "115":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetProjectPrefix(_settingId, _value);
                        break;	
                    }
                // Prefix-from-date getter, string.
                case "179":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _propResult = obj.PreferencesGetProjectPrefixFromDate(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Prefix-from-date setter.
                case "180":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.String _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetProjectPrefixFromDate(_settingId, _value);
                        break;	
                    }
                // The enum is returned as its int value.
                case "181":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        ProjectPrefixSelectorType _propResult = obj.PreferencesGetProjectPrefixSelector(_settingId);
                        answerBuffer = new byte[128];
                        formatter.Write((int)_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // The Int32 is cast to ProjectPrefixSelectorType without a range check, as in 233.
                case "182":
                    {
				        int pos = 0;
				        System.String _settingId;
				        formatter.Read(argBuffer, ref pos, out _settingId);
				        System.Int32 _value;
				        formatter.Read(argBuffer, ref pos, out _value);
				        obj.PreferencesSetProjectPrefixSelector(_settingId, (ProjectPrefixSelectorType)_value);
                        break;	
                    }
                // No arguments; Int32 answer.
                case "160":
                    {
                        System.Int32 _propResult = obj.PersistentDataRemoteVersion();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // No arguments; string answer.
                case "167":
                    {
                        System.String _propResult = obj.GetPersistentDataVersion();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // One folder string in, one string out.
                case "159":
                    {
				        int pos = 0;
				        System.String _executableFolder;
				        formatter.Read(argBuffer, ref pos, out _executableFolder);
				        System.String _propResult = obj.GetUser(_executableFolder);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // One string in, Boolean out.
                case "158":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.Boolean _propResult = obj.IsValidName(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // One string in, string out; keys 169 and 168 split the same step into begin and
                // end.
                case "157":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _propResult = obj.CreateUser(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Begin half of user creation; answers with a string.
                case "169":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        string _propResult = obj.CreateUserBegin(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // End half: one string in, no answer.
                case "168":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        obj.CreateUserEnd(_user);
                        break;	
                    }
                // No arguments; answers with a string array.
                case "156":
                    {
                        string[] _propResult = obj.Users();
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // One string in, no answer.
                case "155":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        obj.UserDeleteUser(_user);
                        break;	
                    }
                // Two strings, the current user first and the new name second.
                case "154":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        obj.UserRename(_user, _name);
                        break;	
                    }
                case "153":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _password;
				        formatter.Read(argBuffer, ref pos, out _password);
				        obj.UserSetPassword(_user, _password);
                        break;	
                    }
                case "152":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _propResult = obj.UserGetPassword(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User, then path; string answer.
                case "151":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        System.String _propResult = obj.UserGetTemplateFromPath(_user, _path);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // One user string in, string out.
                case "150":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _propResult = obj.UserLastTemplateFolder(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same layout as 150.
                case "149":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _propResult = obj.UserTopTemplateFolder(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User, then path; string answer.
                case "148":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        System.String _propResult = obj.UserCreateTemplateFolderFromPath(_user, _path);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Same two-string layout as 151.
                case "147":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        System.String _propResult = obj.UserGetTemplateFolderFromPath(_user, _path);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User and path; Boolean answer.
                case "146":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        System.Boolean _propResult = obj.UserTemplateFolderHasAnnotations(_user, _path);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User and path; string array answer.
                case "145":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _path;
				        formatter.Read(argBuffer, ref pos, out _path);
				        System.String[] _propResult = obj.UserTemplateFolderCollection(_user, _path);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User in; string array of devices out.
                case "144":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        string[] _propResult = obj.UserDevices(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User, then device name; answers with a Guid through the typed Write.
                case "143":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        System.Guid _propResult = obj.UserDeviceGuid(_user, _name);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User, then a Guid; string answer.
                case "142":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        object _guidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _guidObject);
				        System.Guid _guid = (System.Guid)_guidObject;
				        string _propResult = obj.UserDeviceName(_user, _guid);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User, then a Guid; Boolean answer.
                case "141":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        object _guidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _guidObject);
				        System.Guid _guid = (System.Guid)_guidObject;
				        System.Boolean _propResult = obj.UserIsMainDevice(_user, _guid);
                        answerBuffer = new byte[128];
                        formatter.Write(_propResult, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // User, Guid, then the new name; no answer.
                case "140":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        object _guidObject;
				        formatter.Read(argBuffer, ref pos, typeof(System.Guid), out _guidObject);
				        System.Guid _guid = (System.Guid)_guidObject;
				        System.String _name;
				        formatter.Read(argBuffer, ref pos, out _name);
				        obj.UserSetDeviceName(_user, _guid, _name);
                        break;	
                    }
                // User in; the Guid answer is written through the typed Write.
                case "139":
                    {
				        int pos = 0;
				        System.String _user;
				        formatter.Read(argBuffer, ref pos, out _user);
				        System.Guid _mainDevice;
				        _mainDevice = obj.UserMainDevice(_user);
                        answerBuffer = new byte[128];
                        formatter.Write(typeof(System.Guid), _mainDevice, ref answerBuffer, ref answerBufferLength);
                        break;	
                    }
                // Any key without a case, including a setter for a read-only property such as
                // set_3, ends here. The MissingMethodException names the key and the object name
                // given to the constructor.
                default: 
                    throw new MissingMethodException("Method/Property: '" + methodName + "' is not implemented in remote stub: '" + objectName + "'." );
            }
		}

		/// <summary>
		/// constructor
		/// </summary>
		public StubIPersistentDataFacade(IPersistentDataFacade obj, string objectName) : base(obj, objectName)
		{
			// Keeps the interface-typed reference for the switch; the base constructor receives
			// the same object and name.
			this.obj = obj;
		}
	}
}
