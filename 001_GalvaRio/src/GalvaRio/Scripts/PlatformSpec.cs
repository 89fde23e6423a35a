using UnityEngine;

namespace GalvaRio {
	public static class PlatformSpec {
		public static RuntimePlatform platform { get { return Application.platform; } }
		public static string fileProtocol { get; private set; }
		public static bool hasLocalStorage { get; private set; }

		static PlatformSpec () {
			if (IsEditor()) {
				fileProtocol = "file:///";
				hasLocalStorage = true;
			}
			else if (IsAndroid()) {
				fileProtocol = "file://";
				hasLocalStorage = true;
			}
			else if (IsWindows()) {
				fileProtocol = "file:///";
				hasLocalStorage = true;
			}
			else if (IsApple()) {
				fileProtocol = "file://";
				Application.targetFrameRate = 60;
				hasLocalStorage = true;
			}
			else {
				Debug.LogError("PlatformSpec() no known platform! platform=" + Application.platform);
				fileProtocol = string.Empty;
				hasLocalStorage = false;
			}
		}

		/// <summary>
		/// Returns true on every platform; nothing here checks the platform.
		/// </summary>
		public static bool IsMobilePlatform () {
			return true;
		}

		public static bool IsEditor () {
			return Application.isEditor;
		}
		public static bool IsWindows () {
			switch (platform) {
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return true;
				default:
					return false;
			}
		}
		public static bool IsApple () {
			switch (platform) {
				case RuntimePlatform.IPhonePlayer:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.tvOS:
					return true;
				default:
					return false;
			}
		}
		public static bool IsAndroid () {
			return platform == RuntimePlatform.Android;
		}
		public static bool IsWebGL () {
			return platform == RuntimePlatform.WebGLPlayer;
		}
		/// <summary>
		/// Editor platforms are not listed, so they reach the default case and return the enum
		/// name, for example "WindowsEditor".
		/// </summary>
		public static string GetShortOSName () {
			switch (platform) {
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
				case RuntimePlatform.WindowsPlayer:
					return "Windows";
				case RuntimePlatform.IPhonePlayer:
					return "iOS";
				case RuntimePlatform.OSXPlayer:
					return "MacOS";
				default:
					return platform.ToString();
			}
		}
	}
}
