/*
 * Get and set pairs for Java home, Java executable, Gradle home and extra Gradle arguments, each
 * as a string.
 */
namespace Zenranix.TorreTix
{
	interface IJavaSettingsProvider
	{
		void SetJavaHome(string value);
		void SetJavaExePath(string value);
		void SetGradleHome(string value);
		void SetExtraGradleArguments(string value);
		string GetJavaHome();
		string GetJavaExePath();
		string GetGradleHome();
		string GetExtraGradleArguments();
	}
}
