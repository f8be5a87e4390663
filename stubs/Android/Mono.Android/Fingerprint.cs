// Stand-in for Mono.Android's Android.Hardware.Fingerprints and AndroidX.Core's FingerprintManagerCompat and
// CancellationSignal: the sensor and the enrolled fingers are the device's (Android.StandIn.Phone); a touch
// on the sensor (Phone.TouchFingerprint) ends a waiting authentication.
using Android.Content;
using Android.OS;
using Android.StandIn;

namespace Android.Hardware.Fingerprints
{
    /// <summary>
    /// Routes Authenticate on both fingerprint managers to the phone's one sensor listener. A touch
    /// turns into a success or failure callback, and a cancel turns into an error callback with
    /// code 5. Cancelling the signal cancels that listener.
    /// </summary>
    public enum FingerprintAuthenticationFlags
    {
        None = 0,
    }

    public enum FingerprintState
    {
        ErrorCanceled = 5,
    }

    public class FingerprintManager : Java.Lang.Object
    {
        public bool IsHardwareDetected => Phone.FingerprintHardware;

        public bool HasEnrolledFingerprints => Phone.FingerprintHardware && Phone.FingerprintEnrolled;

        public void Authenticate(CryptoObject crypto, CancellationSignal cancel, FingerprintAuthenticationFlags flags, AuthenticationCallback callback, Handler handler)
        {
            // The handler is ignored, and callbacks always come on the main looper, where Android
            // delivers them through the given handler when one is passed.
            var listener = Phone.ListenFingerprint(
                matched =>
                {
                    if (matched)
                        callback.OnAuthenticationSucceeded(new AuthenticationResult());
                    else
                        callback.OnAuthenticationFailed();
                },
                () => callback.OnAuthenticationError(FingerprintState.ErrorCanceled, new Java.Lang.String("Fingerprint operation canceled.")));
            if (cancel != null)
                cancel.Canceled += listener.Cancel;
        }

        public class CryptoObject : Java.Lang.Object
        {
        }

        public class AuthenticationResult : Java.Lang.Object
        {
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(FingerprintState errorCode, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(FingerprintState helpCode, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }
    }
}

namespace AndroidX.Core.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        internal event System.Action Canceled;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (IsCanceled)
                return;
            IsCanceled = true;
            Canceled?.Invoke();
        }
    }
}

namespace AndroidX.Core.Hardware.Fingerprint
{
    public class FingerprintManagerCompat : Java.Lang.Object
    {
        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        public bool IsHardwareDetected => (int)Build.VERSION.SdkInt >= 23 && Phone.FingerprintHardware;

        public bool HasEnrolledFingerprints => IsHardwareDetected && Phone.FingerprintEnrolled;

        public void Authenticate(CryptoObject crypto, int flags, AndroidX.Core.OS.CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            var listener = Phone.ListenFingerprint(
                matched =>
                {
                    if (matched)
                        callback.OnAuthenticationSucceeded(new AuthenticationResult());
                    else
                        callback.OnAuthenticationFailed();
                },
                () => callback.OnAuthenticationError(5, new Java.Lang.String("Fingerprint operation canceled.")));
            if (cancel != null)
                cancel.Canceled += listener.Cancel;
        }

        public class CryptoObject : Java.Lang.Object
        {
        }

        public class AuthenticationResult : Java.Lang.Object
        {
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }
    }
}
