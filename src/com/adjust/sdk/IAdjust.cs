/*
 * Declares the Adjust service contract and the two enums used to configure it; one AdjustConfig
 * goes in through start, and the other members toggle state or send data.
 */
using UnityEngine;

namespace com.adjust.sdk {
    /// <summary>
    /// Levels rise from 1 to 6, and no member is 0, so an unset field of this type matches no named
    /// level.
    /// </summary>
    public enum AdjustLogLevel 
    {
        Verbose = 1,
        Debug   = 2,
        Info    = 3,
        Warn    = 4,
        Error   = 5,
        Assert  = 6
    };

    public enum AdjustEnvironment 
    {
        /// <summary>
        /// Sandbox is 0, so an unset field of this type defaults to Sandbox rather than Production.
        /// </summary>
        Sandbox    = 0,
        Production = 1
    };

    public interface IAdjust {
        bool isEnabled();

        void onPause();

        void onResume();

        void setEnabled(bool enabled);

        void setOfflineMode(bool enabled);

        void start(AdjustConfig adjustConfig);

        void trackEvent(AdjustEvent adjustEvent);
        
        void setDeviceToken(string deviceToken);

        void setReferrer(string referrer);
    }
}
