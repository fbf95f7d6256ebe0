/*
 * Creates a Team Foundation server object by reflection from a server name, authenticates it, and
 * hands out its version-control service wrapped as MyVersionControlServer.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace JALMENIA.SourceControl.TFS {
	internal class MyTeamFoundationServer {
		private static Type SelfType = AssemblyKeeper.GetTfsType(WrapperType.TeamFoundationServer);

		public readonly object Self;
		public MyTeamFoundationServer(string name) {
			Self = SelfType
				.GetConstructor(new Type[] { typeof(string) })
				.Invoke(BindingFlags.Default, null, new object[] { name }, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Looked up on the first call and cached per instance, so later calls reuse it.
		/// </summary>
		private MethodInfo methodAuthenticate;
		public void Authenticate() {
			if (methodAuthenticate == null) {
				methodAuthenticate = SelfType
					.GetMethod("Authenticate", Type.EmptyTypes);
			}

			methodAuthenticate.Invoke(Self, null);
		}

		private MethodInfo methodGetService;
		public MyVersionControlServer GetVersionControlServer() {
			if (methodGetService == null) {
				methodGetService = SelfType
					.GetMethod("GetService", new Type[] { typeof(Type) });
			}

			// GetService is asked for the runtime VersionControlServer type and the result is
			// wrapped; that wrapper's constructor subscribes to the result's NonFatalError event.
			var val = methodGetService.Invoke(Self, new object[] { MyVersionControlServer.SelfType });
			return new MyVersionControlServer(val);
		}

	}
}
