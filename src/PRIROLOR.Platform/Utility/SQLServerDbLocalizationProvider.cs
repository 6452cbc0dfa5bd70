/*
 * Serves localized strings from a SQL Server table named LocalizedResources, looking rows up by
 * assembly full name, context, component and UI language, and optionally writing missing entries
 * back. Nothing touches the database until ResourceIdentification receives a connection string.
 * That setter opens one connection and prepares one read command and one insert command, which all
 * later lookups and saves reuse and which Dispose drops again. The GetString overloads go through
 * GetResourceStringFromDb and, when AutoSaveUnknown is on, through InsertResourceStringIntoDb;
 * Save uses the same insert. Fonts, caching and clearing have no data behind them here, and
 * IsCapableOf answers from the Capability attributes on the class.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;

namespace PRIROLOR.Platform.Utility
{
  /// <summary>
  /// These attributes are what IsCapableOf consults, so changing a flag here changes what callers
  /// are told the provider can do.
  /// </summary>
  [Capability("CanLocalizeAutoSave", true)]
  [Capability("CanLocalizeMenu", false)]
  [Capability("CanLocalizeCache", false)]
  [Capability("CanLocalizeString", true)]
  [Capability("CanLocalizeImage", false)]
  [Capability("CanGenerateUILanguageChange", false)]
  [ClassInterface(ClassInterfaceType.None)]
  [Guid("8A56DD46-57A2-43d9-99E4-D73B691E7571")]
  public class SQLServerDbLocalizationProvider : ILocalizationProvider, ILocalizationWriter, ICapability, IDisposable
  {
    #region Event Declarations

    public event LocalizationUILanguageChangingEventHandler UILanguageChanging;
    public event EventHandler UILanguageChanged;

    #endregion

    #region Properties

    public virtual string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        // Null and empty are both rejected, so Name can never be blanked after Initialize sets the
        // default.
        if (value == null || value.Length == 0)
        {
          throw new ArgumentException("SQLServerDbLocalizationProvider.Name - Name must be non-blank");
        }
        name = value;
      }
    }

    public virtual string Description
    {
      get
      {
        return this.description;
      }
      set
      {
        description = value;
      }
    }
    public virtual ILocalizationManager LocalizationManager
    {
      get
      {
        return lm;
      }
      set
      {
        // A null manager is stored but leaves the current UILanguage untouched; a non-null one has
        // its language pushed through the UILanguage setter, so it is normalized the same way.
        lm = value;
        if (lm != null)
        {
          UILanguage = lm.UILanguage;
        }
      }
    }
    public virtual string ResourceIdentification
    {
      get
      {
        return dbConnectionString;
      }
      set
      {
        // Assigning the same string again is a no-op and keeps the open connection. Any new
        // string, including null, drops the old connection and commands and tries to open a new
        // one; if Open throws, the new string is already stored and no commands exist, so lookups
        // then fail with InvalidOperationException.
        if (this.dbConnectionString != value)
        {
          this.dbConnectionString = value;
          this.supportedUILanguages = null;
          InitializeDb();
        }
      }
    }
    public virtual string UILanguage
    {
      get
      {
        return uiLanguage;
      }
      set
      {
        // CreateSpecificCulture maps a neutral name to a specific culture, so setting "fr" stores
        // "fr-FR", and that normalized name is what reaches the UILanguage column.
        CultureInfo uiCul = CultureInfo.CreateSpecificCulture(value);
        // The comparison is against the normalized name, so "fr" and "fr-FR" count as the same
        // language and neither reassigns the fields.
        if (uiLanguage != uiCul.Name)
        {
          uiCulture = uiCul;
          uiLanguage = uiCulture.Name;
        }
      }
    }

    public virtual ILocalizableLanguageInfoCollection SupportedUILanguages
    {
      get
      {
        // Never assigned anything but null in this class, so callers get null back.
        return supportedUILanguages;
      }
    }

    public virtual bool AutoSaveUnknown
    {
      get
      {
        return autoSave;
      }
      set
      {
        autoSave = value;
      }
    }
    public virtual bool Caching
    {
      get
      {
        // Caching is always reported off, and the setter discards whatever is assigned.
        return false;
      }
      set
      {
        return;
      }
    }

    #endregion

    #region Methods

    public virtual void Clear()
    {
      return;
    }

    public virtual bool GetFont(Assembly assembly, string contextName, string resourceName, out Font font)
    {
      font = null;
      return false;
    }

    public virtual bool GetFont(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out Font font)
    {
      font = null;
      return false;
    }

    public virtual bool GetString(Assembly assembly, string contextName, string resourceName, out string localizedResource)
    {
      // Looks up under the provider's current language. On a miss with auto-save on, the resource
      // name itself is inserted as the value; the call still returns false and a null string, and
      // the inserted row is found on the next lookup.
      localizedResource = GetResourceStringFromDb(assembly, contextName, resourceName, uiLanguage);
      if (autoSave && localizedResource == null)
      {
        InsertResourceStringIntoDb(assembly, contextName, resourceName, uiLanguage, resourceName);
      }
      return localizedResource != null;
    }

    public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, out string localizedResource)
    {
      localizedResource = GetResourceStringFromDb(assembly, contextName, resourceName, uiLanguageName);
      if (autoSave && localizedResource == null)
      {
        InsertResourceStringIntoDb(assembly, contextName, resourceName, uiLanguageName, resourceName);
      }
      return localizedResource != null;
    }

    public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
    {
      // The lookup and any auto-saved row use the provider's current language. A miss falls back
      // to defaultValue, so the method returns true whenever a default is given. Example: no row,
      // auto-save on, default "OK" inserts "OK" and returns "OK" with true.
      localizedResource = GetResourceStringFromDb(assembly, contextName, resourceName, uiLanguage);
      if (autoSave && localizedResource == null && defaultValue != null)
      {
        InsertResourceStringIntoDb(assembly, contextName, resourceName, uiLanguage, defaultValue);
      }
      if (localizedResource == null)
      {
        localizedResource = defaultValue;
      }
      return localizedResource != null;
    }

    public virtual bool GetString(Assembly assembly, string contextName, string resourceName, string uiLanguageName, string uiLanguageNameForDefault, string defaultValue, out string localizedResource)
    {
      // Same fallback as the overload above, but both the lookup and the auto-saved row use the
      // explicitly passed language instead of the provider's current one.
      localizedResource = GetResourceStringFromDb(assembly, contextName, resourceName, uiLanguageName);
      if (autoSave && localizedResource == null && defaultValue != null)
      {
        InsertResourceStringIntoDb(assembly, contextName, resourceName, uiLanguageName, defaultValue);
      }
      if (localizedResource == null)
      {
        localizedResource = defaultValue;
      }
      return localizedResource != null;
    }

    public bool Save(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName, string uiLanguage, Object value)
    {
      // Only string values are stored; null or any other type returns false without touching the
      // database. Inserts are not checked for an existing row, so saving the same key twice relies
      // on the table to accept or reject the duplicate.
      if (value == null)
      {
        return false;
      }

      if (value.GetType() != typeof(string))
      {
        return false;
      }

      return InsertResourceStringIntoDb(assembly, contextName, componentName, uiLanguage, (string)value);
    }

    #endregion

    #region Constructors and Destructors

    public SQLServerDbLocalizationProvider(ILocalizationManager lm)
    {
      // The manager is assigned to the field directly after Initialize, bypassing the property, so
      // the provider keeps the current UI culture instead of copying the manager's language.
      Initialize();
      this.lm = lm;
    }

    ~SQLServerDbLocalizationProvider()
    {
      Dispose(false);
    }

    #endregion

    #region Implementation of IDisposable

    public virtual void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Only an explicit Dispose closes the connection; the finalizer passes false and does
      // nothing, so an undisposed provider keeps its connection until the SqlConnection is
      // collected.
      if (disposing)
      {
        // Release managed resources...
        CloseDb();
      }
    }

    #endregion

    #region Implementation of ICapability

    private static Type thisType = typeof(SQLServerDbLocalizationProvider);
    public virtual bool IsCapableOf(string capability)
    {
      // Passes the static type instead of GetType(), so a subclass is asked about the attributes
      // declared on this class.
      return Capability.IsCapableOf(thisType, capability);
    }

    #endregion

    #region Implementation of IFailActive Navigation

    public virtual bool FailRequests
    {
      get
      {
        return failRequests;
      }
      set
      {
        failRequests = value;
      }
    }

    #endregion

    #region Event Raising Methods

    protected virtual bool OnUILanguageChanging(string newUILanguage)
    {
      if (UILanguageChanging != null)
      {
        LocalizationUILanguageChangingEventArgs e = new LocalizationUILanguageChangingEventArgs(newUILanguage);
        // Handler exceptions are swallowed. A throwing handler also stops any later handlers in
        // the multicast chain, and the result then reflects whatever Cancel was set before the
        // throw.
        try
        {
          UILanguageChanging(this, e);
        }
        catch
        {
        }
        return !e.Cancel;
      }
      // With no subscribers the change is allowed.
      return true;
    }

    protected virtual void OnUILanguageChanged()
    {
      if (UILanguageChanged != null)
      {
        try
        {
          UILanguageChanged(this, EventArgs.Empty);
        }
        catch
        {
        }
      }
    }

    #endregion



    #region Private Members

    /// <summary>
    /// Matches exactly on all four key columns; the TypeName column is returned so the reader can
    /// reject rows that do not hold strings.
    /// </summary>
    const string sqlReadQuery =
      "Select TypeName, ResourceValue " +
      "From LocalizedResources " +
      "Where AssemblyName = @AssemblyName " +
      "And ContextName = @ContextName " +
      "And ComponentName = @ComponentName " +
      "And UILanguage = @UILanguage ";

    const string sqlInsertStatement =
      "Insert Into LocalizedResources " +
      "(AssemblyName, ContextName, ComponentName, UILanguage, TypeName, ResourceValue) " +
      "Values " +
      "(@AssemblyName, @ContextName, @ComponentName, @UILanguage, @TypeName, @ResourceValue)";
    const string columnAssemblyName = "AssemblyName";
    const string columnContextName = "ContextName";
    const string columnComponentName = "ComponentName";
    const string columnUILanguage = "UILanguage";
    const string columnTypeName = "TypeName";
    const string columnResourceValue = "ResourceValue";
    const string paramAssemblyName = "@AssemblyName";
    const string paramContextName = "@ContextName";
    const string paramComponentName = "@ComponentName";
    const string paramUILanguage = "@UILanguage";
    const string paramTypeName = "@TypeName";
    const string paramResourceValue = "@ResourceValue";
    const string typeNameString = "System.String";

    private void CloseDb()
    {
      // The commands are only dropped, not disposed; the connection is closed and cleared, so a
      // second call finds everything null and does nothing.
      if (sqlReadCommand != null)
      {
        sqlReadCommand = null;
      }
      if (sqlInsertCommand != null)
      {
        sqlInsertCommand = null;
      }
      if (sqlConnection != null)
      {
        sqlConnection.Close();
        sqlConnection = null;
      }
    }

    private string GetResourceStringFromDb(Assembly assembly, string contextName, string componentName, string uiLanguage)
    {
      // This is the precondition for every lookup: ResourceIdentification must have opened the
      // connection first.
      if (sqlConnection == null || sqlReadCommand == null)
      {
        throw new System.InvalidOperationException("SQLServerDbLocalizationProvider.GetResourceStringFromDb - connection to database has not been opened");
      }
      // The one prepared command is reused for every call, with only its parameter values
      // overwritten each time.
      sqlReadCommand.Parameters[paramAssemblyName].Value = assembly.FullName;
      sqlReadCommand.Parameters[paramContextName].Value = contextName;
      sqlReadCommand.Parameters[paramComponentName].Value = componentName;
      sqlReadCommand.Parameters[paramUILanguage].Value = uiLanguage;

      SqlDataReader reader = null;
      string localizedResource = null;
      try
      {
        // SingleRow reads at most one row, so if duplicate keys exist, whichever row the server
        // returns first wins.
        reader = sqlReadCommand.ExecuteReader(CommandBehavior.SingleRow);
        if (reader == null)
        {
          return null;
        }
        if (!reader.Read())
        {
          return null;
        }
        int ordinal = reader.GetOrdinal(columnTypeName);
        string typeName = reader.GetString(ordinal);
        // The stored type name must equal "System.String" exactly; any other value is treated as a
        // miss, and a later auto-save may then insert a second row for the same key.
        if (typeName != typeNameString)
        {
          return null;
        }
        ordinal = reader.GetOrdinal(columnResourceValue);
        localizedResource = reader.GetString(ordinal);
      }
      finally
      {
        // Closing the reader in finally frees the shared connection for the next command, even
        // when a read throws or an early return occurs.
        if (reader != null)
        {
          reader.Close();
        }
      }
      return localizedResource;
    }

    private bool InsertResourceStringIntoDb(Assembly assembly, string contextName, string componentName, string uiLanguage, string resourceValue)
    {
      if (sqlConnection == null || sqlInsertCommand == null)
      {
        throw new System.InvalidOperationException("SQLServerDbLocalizationProvider.InsertResourceStringIntoDb - connection to database has not been opened");
      }
      sqlInsertCommand.Parameters[paramAssemblyName].Value = assembly.FullName;
      sqlInsertCommand.Parameters[paramContextName].Value = contextName;
      sqlInsertCommand.Parameters[paramComponentName].Value = componentName;
      sqlInsertCommand.Parameters[paramUILanguage].Value = uiLanguage;
      // Every row written by this provider is tagged as a string, which is what the read path
      // requires to return it.
      sqlInsertCommand.Parameters[paramTypeName].Value = typeNameString;
      sqlInsertCommand.Parameters[paramResourceValue].Value = resourceValue;
      // Returns true only when exactly one row is affected; database errors propagate as
      // exceptions instead of returning false.
      return (sqlInsertCommand.ExecuteNonQuery() == 1);
    }

    private void Initialize()
    {
      lm = null;
      name = "SQL Server Database Localization Provider";
      description = "SQL Server 7 Database Localization Provider";
      // The starting language comes from the thread's current UI culture, taken as its name
      // without the specific-culture normalization that the UILanguage setter applies.
      uiLanguage = CultureInfo.CurrentUICulture.Name;
      uiCulture = System.Globalization.CultureInfo.CurrentUICulture;
      autoSave = false;
      failRequests = false;
      supportedUILanguages = null;
      dbConnectionString = null;
      sqlConnection = null;
      sqlReadCommand = null;
      sqlInsertCommand = null;
    }

    /// <summary>
    /// Closing first ensures that repeated connection-string changes never leave an earlier
    /// connection open.
    /// </summary>
    private void InitializeDb()
    {
      CloseDb();
      sqlConnection = new SqlConnection(dbConnectionString);
      sqlConnection.Open();

      sqlReadCommand = new SqlCommand(sqlReadQuery, sqlConnection);
      // Sizes here are 255 for assembly name and 50 for the other keys, and the read and insert
      // commands must use the same sizes so that both see the same key values.
      sqlReadCommand.Parameters.Add(new SqlParameter(paramAssemblyName, SqlDbType.VarChar, 255, columnAssemblyName));
      sqlReadCommand.Parameters.Add(new SqlParameter(paramContextName, SqlDbType.VarChar, 50, columnContextName));
      sqlReadCommand.Parameters.Add(new SqlParameter(paramComponentName, SqlDbType.VarChar, 50, columnComponentName));
      sqlReadCommand.Parameters.Add(new SqlParameter(paramUILanguage, SqlDbType.VarChar, 50, columnUILanguage));
      // Prepare needs the connection to be open, which is why Open comes first.
      sqlReadCommand.Prepare();

      sqlInsertCommand = new SqlCommand(sqlInsertStatement, sqlConnection);
      sqlInsertCommand.Parameters.Add(new SqlParameter(paramAssemblyName, SqlDbType.VarChar, 255, columnAssemblyName));
      sqlInsertCommand.Parameters.Add(new SqlParameter(paramContextName, SqlDbType.VarChar, 50, columnContextName));
      sqlInsertCommand.Parameters.Add(new SqlParameter(paramComponentName, SqlDbType.VarChar, 50, columnComponentName));
      sqlInsertCommand.Parameters.Add(new SqlParameter(paramUILanguage, SqlDbType.VarChar, 50, columnUILanguage));
      sqlInsertCommand.Parameters.Add(new SqlParameter(paramTypeName, SqlDbType.VarChar, 50, columnTypeName));
      // Resource values are declared as 255-character VarChar, the same size as the assembly name.
      sqlInsertCommand.Parameters.Add(new SqlParameter(paramResourceValue, SqlDbType.VarChar, 255, columnResourceValue));
      sqlInsertCommand.Prepare();
    }

    private string name;
    private string description;
    private bool failRequests;
    private ILocalizationManager lm;
    private bool autoSave;
    /// <summary>
    /// Serves as the ResourceIdentification value; changing it is the only path that opens the
    /// database.
    /// </summary>
    private string dbConnectionString;
    private SqlConnection sqlConnection;
    private SqlCommand sqlInsertCommand;
    private SqlCommand sqlReadCommand;
    private CultureInfo uiCulture;
    private string uiLanguage;
    private ILocalizableLanguageInfoCollection supportedUILanguages;
    #endregion
  }

}
