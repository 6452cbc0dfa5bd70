/*
 * Declares the dual (IDispatch plus vtable) COM interfaces through which COM clients create
 * objects by a simple class name and obtain factory objects. The factory and platform interfaces
 * each come in two versions. The second version repeats the first's members under the same DispIds
 * and adds new ones, so the same ids name the same members in both.
 */
namespace PRIROLOR.Platform.Utility.COM
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("22A1FF69-74EA-4067-B54B-391F2B7CC408")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [System.ComponentModel.Description("Creates objects by looking up class definition using a simple 'class name' as key (for COM - use latest interface IFactoryCOM2)")]
    public interface IFactoryCOM
    {
        #region Members
        /// <summary>
        /// Late-bound callers reach members through these fixed DispIds. The values 0x60020000 to
        /// 0x60020002 match the same-named members in IFactoryCOM2.
        /// </summary>
        [DispId(0x60020000)]
        object CreateInstance(string className);
        [DispId(0x60020001)]
        System.Type GetType(string className);
        [DispId(0x60020002)]
        string GetTypeSpecification(string className);
        #endregion
    }

    [ComVisible(true)]
    [Guid("77052C5C-7F57-4c01-AE9B-5FA7367FF4F4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [System.ComponentModel.Description("Creates objects by looking up class definition using a simple 'class name' as key (for COM - use latest interface IFactoryCOM2)")]
    public interface IFactoryCOM2
    {
        #region Methods
        [DispId(0x60020000)]
        object CreateInstance(string className);
        [DispId(0x60020001)]
        System.Type GetType(string className);
        [DispId(0x60020002)]
        string GetTypeSpecification(string className);
        /// <summary>
        /// Each WithDefault variant takes the class name plus a default type specification string,
        /// using DispIds after the three shared ones.
        /// </summary>
        [DispId(0x60020003)]
        object CreateInstanceWithDefault(string className, string defaultTypeSpecification);
        [DispId(0x60020004)]
        System.Type GetTypeWithDefault(string className, string defaultTypeSpecification);
        [DispId(0x60020005)]
        string GetTypeSpecificationWithDefault(string className, string defaultTypeSpecification);
        #endregion
    }

    [ComVisible(true)]
    [Guid("7B511CB7-AD7E-49d2-8787-59D31EA59EDC")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [System.ComponentModel.Description("Returns factory implementations (for COM - use latest interface IFactoryPlatformCOM3)")]
    public interface IFactoryPlatformCOM
    {
        #region Public properties
        /// <summary>
        /// These properties return the older IFactoryCOM. IFactoryPlatformCOM2 returns IFactoryCOM2
        /// under the same ids instead.
        /// </summary>
        [DispId(0x60020000)]
        IFactoryCOM FactoryConfigurationFile { get; }
        [DispId(0x60020001)]
        IFactoryCOM FactoryRegistry { get; }
        #endregion
    }

    [ComVisible(true)]
    [Guid("71C70675-18B4-4741-9023-F6ED4D310402")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [System.ComponentModel.Description("Returns factory implementations (for COM - use latest interface IFactoryPlatformCOM3)")]
    public interface IFactoryPlatformCOM2
    {
        #region Public properties
        [DispId(0x60020000)]
        IFactoryCOM2 FactoryConfigurationFile { get; }
        [DispId(0x60020001)]
        IFactoryCOM2 FactoryRegistry { get; }
        /// <summary>
        /// This is the only DispId here that IFactoryPlatformCOM lacks.
        /// </summary>
        [DispId(0x60020002)]
        IFactoryCOM2 FactoryGeneral { get; }
        #endregion
    }

    [ComVisible(true)]
    [Guid("9EE218E9-5E8D-43e7-AF3B-DEB82586E868")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [System.ComponentModel.Description("Describes the specific properties for managing the registry based factory implementation")]
    public interface IFactoryRegistryCOM
    {
        #region Public properties
        /// <summary>
        /// This read-write setting is the only member of this interface; it is the registry key
        /// name for the registry-based factory.
        /// </summary>
        [DispId(0x60020000)]
        string KeyRegistryName { get; set; }
        #endregion
    }
}
