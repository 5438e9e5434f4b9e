/*
 * Asks Java for the device's default Locale through JNI and returns its toString text, such as
 * en_US; both Java references are disposed after the call.
 */
using UnityEngine;
namespace SysLocalePlugin {
    public class SysLocale : MonoBehaviour {

        public static string getSystemLocale () {
            string locale = string.Empty;
            using (AndroidJavaClass cls_Locale = new AndroidJavaClass("java.util.Locale")) {
                using (AndroidJavaObject locale_default = cls_Locale.CallStatic<AndroidJavaObject>("getDefault")) {
					locale = locale_default.Call<string>("toString");
				}
			}
            return locale;
		}
	}
} 
