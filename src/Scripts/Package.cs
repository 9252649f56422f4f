/*
 * Checks on Android whether any listed superuser package is installed, and reads the app's own
 * signing data as a string. Both use JNI calls into the package manager reached through the
 * current Unity activity. Each JNI method attaches the thread and pushes a local frame, popping it
 * in finally so local references are freed even when a call throws. Exceptions are swallowed: the
 * package check then returns whatever it had found so far, and the signature comes back empty.
 */
using UnityEngine;
using System;

/// <summary>
/// パッケージクラス
/// </summary>
public class Package
{
	/// <summary>
	/// スーパユーザーのパッケージ名
	/// </summary>
	static string[] m_su = "org.masteraxe.superuser/com.yellowes.su/eu.chainfire.supersu/com.gorserapp.superuser/com.koushikdutta.superuser/com.mueskor.superuser.su/com.noshufou.android.su"
	.Split(new char[]{'/'});

	/// <summary>
	/// スーパユーザーが入っているか
	/// </summary>
	public static bool CheckInstalledPackage(out bool found)
	{
		found = false;
		// found is set by one specific package name, separately from ret. The loop can stop at the
		// first superuser match before that name is reached, which leaves found false.
		bool ret = false;
		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0);
		try {
			using(var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				using(var currentActivityObject = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity")) {
					using(var packageManagerObject = currentActivityObject.Call<AndroidJavaObject>("getPackageManager")) {
						using(var applicationInfoList = packageManagerObject.Call<AndroidJavaObject>("getInstalledApplications", 0)) {
							// size() gives the count used to fetch each list entry by index
							// through GetPackageName.
							int appNum = applicationInfoList.Call<int>("size");

							for(int i = 0; i < appNum; i++) {
								string packageName = GetPackageName(applicationInfoList, i);

								if(string.IsNullOrEmpty(packageName) == false) {
									if(packageName == "com.ixlavio.haniworld") found = true;
									for(int j = 0; j < m_su.Length; j++) {
										if(m_su[j] == packageName) {
											ret = true;
											break;
										}
									}
									if(ret == true) break;
								}
							}
						}
					}
				}
			}
		} catch(Exception) {
		} finally {
			AndroidJNI.PopLocalFrame(IntPtr.Zero);
		}
		return(ret);
	}

	/// <summary>
	/// パッケージ名を取得する
	/// </summary>
	static string GetPackageName(AndroidJavaObject joApplicationInfoList, int index)
	{
		string packageName = string.Empty;

		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0);
		try {
			using(var joApplicationInfo = joApplicationInfoList.Call<AndroidJavaObject>("get", index))
				packageName = joApplicationInfo.Get<string>("packageName");
		} catch(Exception) {
			// A failed lookup yields an empty name, which the caller's IsNullOrEmpty test skips.
			return(string.Empty);
		} finally {
			AndroidJNI.PopLocalFrame(IntPtr.Zero);
		}

		return(packageName);
	}

	/// <summary>
	/// 署名を取得する
	/// </summary>
	public static string GetSignature()
	{
		string sig = string.Empty;

		AndroidJNI.AttachCurrentThread();
		AndroidJNI.PushLocalFrame(0);
		try {
			using(var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using(var currentActivityObject = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
			using(var applicationContext = currentActivityObject.Call<AndroidJavaObject>("getApplicationContext"))
			using(var packageManagerObject = applicationContext.Call<AndroidJavaObject>("getPackageManager"))
			{
				int flag = 65;
				string packageName = applicationContext.Call<string>("getPackageName");
				using (var packageInfo = packageManagerObject.Call<AndroidJavaObject>("getPackageInfo", packageName, flag))
				{
					var signatureArray = packageInfo.Get<AndroidJavaObject[]>("signatures");
					foreach (var sigObj in signatureArray)
					{
						// Each entry overwrites sig, so when several signatures exist only the
						// last one's character string is returned.
						sig = sigObj.Call<string>("toCharsString");
					}
				}
			}
		} catch(Exception) {
			sig = string.Empty;
		} finally {
			AndroidJNI.PopLocalFrame(IntPtr.Zero);
		}

		return(sig);
	}
}
