/*
 * Wraps the current application domain in a single instance built during static initialization,
 * and CurrentDomain always returns that same instance. Other members read from the wrapped domain.
 */
using global::System;

namespace PRIROLOR.Platform.Utility.DotNETExtensions.System {
  /// <summary>
  /// Application domain of the application; hands on to System.AppDomain.
  /// </summary>
  public sealed class AppDomain {

    private static readonly AppDomain currentDomain = new AppDomain(global::System.AppDomain.CurrentDomain);

    private readonly global::System.AppDomain domain;

    private AppDomain(global::System.AppDomain domain) {
      this.domain = domain;
    }

    public static AppDomain CurrentDomain {
      get { return AppDomain.currentDomain; }
    }

    public AppDomainSetup SetupInformation {
      get { return this.domain.SetupInformation; }
    }

    public string FriendlyName {
      get { return this.domain.FriendlyName; }
    }

    public event UnhandledExceptionEventHandler UnhandledException {
      // Handlers attach to the underlying domain's event, so removing one needs the same delegate
      // that was added.
      add { this.domain.UnhandledException += value; }
      remove { this.domain.UnhandledException -= value; }
    }
  }
}
