using Android.App;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Fingerprints;
using Android.OS;
using AndroidX.Core.Hardware.Fingerprint;
using AndroidX.Core.OS;
using ObvaTo.VelneLin.Services;
using Java.Lang;
using System;

namespace ObvaTo.FsBasicPersonalBank.Droid.BiometricId
{
    /// <summary>
    /// Реализация сервиса работы с идентификацией по отпечаткам пальцев для android
    /// </summary>
    public static class BiometricIdService
    {

        private static Activity _mainActivity;

        /// <summary>
        /// Инициализировать сервис (получить активити)
        /// </summary>
        /// <param name="mainActivity">Активити</param>
        public static void Init(Activity mainActivity)
        {
            _mainActivity = mainActivity;
            // The compat manager is the fallback for when the platform fingerprint service is
            // unavailable and returns null.
            _fingerprintManagerCompat = FingerprintManagerCompat.From(_mainActivity);
            _fingerprintManager = _mainActivity.GetSystemService(Context.FingerprintService) as Android.Hardware.Fingerprints.FingerprintManager;
        }

        private static FingerprintManagerCompat _fingerprintManagerCompat;
        private static Android.Hardware.Fingerprints.FingerprintManager _fingerprintManager;

        /// <summary>
        /// Получить статус сервиса
        /// </summary>
        /// <returns></returns>
        public static BiometricIdStatus GetStatus()
        {
            // проверяем поддержку сканера отпечатков пальцев на устройстве
            if (_fingerprintManager == null)
            {
                if (!_fingerprintManagerCompat.IsHardwareDetected)
                {
                    return BiometricIdStatus.None;
                }

                // проверяем записи отпечатков пальца
                if (!_fingerprintManagerCompat.HasEnrolledFingerprints)
                {
                    return BiometricIdStatus.NoDeviceSecuirity;
                }
            }
            else
            {
                if (!_fingerprintManager.IsHardwareDetected)
                {
                    return BiometricIdStatus.None;
                }

                // проверяем записи отпечатков пальца
                if (!_fingerprintManager.HasEnrolledFingerprints)
                {
                    return BiometricIdStatus.NoDeviceSecuirity;
                }
            }


            // проверяем защищенный экран блокировки
            var keyGuardManager = (KeyguardManager)_mainActivity.GetSystemService(Context.KeyguardService);
            // A lock screen without a secure credential is reported the same way as having no
            // enrolled fingerprints.
            if (!keyGuardManager.IsKeyguardSecure)
            {
                // экран блокировки не защищен
                return BiometricIdStatus.NoDeviceSecuirity;
            }


            // проверяем наличие разрешения
            var fingerprintPermission = _mainActivity.CheckSelfPermission(Manifest.Permission.UseFingerprint);
            var biometricPermission = _mainActivity.CheckSelfPermission(Manifest.Permission.UseBiometric);

            // Either the older fingerprint permission or the biometric permission is enough.
            if (fingerprintPermission != Permission.Granted && biometricPermission != Permission.Granted)
            {
                // нет разрашения на работу с идентификацией по отпечатками пальцев
                return BiometricIdStatus.NoPermission;
            }

            return BiometricIdStatus.Active;
        }

        /// <summary>
        /// Начать аутентификацию по идентификатору
        /// </summary>
        /// <param name="onSucces">Действие в случае успешной аутентификации</param>
        /// <param name="onFailed">Действие в случае не успешной аутентификации</param>
        public static void StartAuthenticate(Action onSucces, Action onFailed)
        {
            // A missing success action or a status other than Active ends the call silently, and
            // neither callback is invoked.
            if (onSucces == null || GetStatus() != BiometricIdStatus.Active)
            {
                // обязательный аргумент не заполнен или не выполнены условия возможности использования детектора
                return;
            }
            if (_fingerprintManager == null)
            {
                // Only one of the two signals is set, matching the manager in use, so
                // CancelAuthenticate can tell which one to cancel.
                cancellationSignal = new AndroidX.Core.OS.CancellationSignal();
                FingerTouchIdAuthCallbacksCompat callbacks = new FingerTouchIdAuthCallbacksCompat(onSucces, onFailed);
                // No crypto object is passed, so a success only confirms a finger match and is not
                // tied to any key.
                _fingerprintManagerCompat.Authenticate(null, 0, cancellationSignal, callbacks, null);
            }
            else
            {
                cancellationSignalNew = new Android.OS.CancellationSignal();
                FingerTouchIdAuthCallbacks callbacks = new FingerTouchIdAuthCallbacks(onSucces, onFailed);
                _fingerprintManager.Authenticate(null, cancellationSignalNew, 0, callbacks, null);
            }
        }

        private static AndroidX.Core.OS.CancellationSignal cancellationSignal = null;

        private static Android.OS.CancellationSignal cancellationSignalNew = null;

        /// <summary>
        /// Отменить аутентификацию
        /// </summary>
        public static void CancelAuthenticate()
        {
            // At most one signal is cancelled per call, and the compat signal is checked first.
            if (cancellationSignal != null)
            {
                cancellationSignal.Cancel();
                cancellationSignal = null;
                return;
            }
            if (cancellationSignalNew != null)
            {
                cancellationSignalNew.Cancel();
                cancellationSignalNew = null;
            }
        }

    }

    /// <summary>
    /// Класс расширения для обработки callbacks аутентификации по отпечаткам пальцев инкапсулирует внутренний функционал
    /// </summary>
    class FingerTouchIdAuthCallbacks : Android.Hardware.Fingerprints.FingerprintManager.AuthenticationCallback
    {
        /// <summary>
        /// Действие в случае успешной аутентификации
        /// </summary>
        private readonly Action _onSuccess;

        /// <summary>
        /// Действие в случае не успешной аутентификации
        /// </summary>
        private readonly Action _onFailed;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="onSucces">Действие в случае успешной аутентификации</param>
        /// <param name="onFailed">Действие в случае не успешной аутентификации</param>
        public FingerTouchIdAuthCallbacks(Action onSucces, Action onFailed)
        {
            _onSuccess = onSucces;
            _onFailed = onFailed;
          
        }

        /// <summary>
        /// Подтвердить как успешную аутентификацию
        /// </summary>
        /// <param name="result"></param>
        public override void OnAuthenticationSucceeded(Android.Hardware.Fingerprints.FingerprintManager.AuthenticationResult result)
        {
            _onSuccess?.Invoke();
        }

        /// <summary>
        /// Подтвердить как не успешную аутентификацию
        /// </summary>
        /// <param name="errMsgId"></param>
        /// <param name="errString"></param>
        public override void OnAuthenticationError(FingerprintState errMsgId, Java.Lang.ICharSequence errString)
        {
            // A cancel started by CancelAuthenticate also arrives here and must not be reported to
            // the caller as a failure.
            if (errMsgId == FingerprintState.ErrorCanceled)
            {
                // ошибка в связи с отменой 
                return;
            }
            _onFailed?.Invoke(); ;
        }

        /// <summary>
        /// Подтвердить как не успешную аутентификацию
        /// </summary>
        public override void OnAuthenticationFailed()
        {
            _onFailed?.Invoke();
        }

        /// <summary>
        /// Подтвердить как не успешную аутентификацию
        /// </summary>
        /// <param name="helpMsgId"></param>
        /// <param name="helpString"></param>
        public override void OnAuthenticationHelp(FingerprintState helpMsgId, Java.Lang.ICharSequence helpString)
        {
            // Help messages such as a partial scan are also reported as a failure, so onFailed can
            // fire several times in one attempt.
            _onFailed?.Invoke();
        }
    }

    /// <summary>
    /// Класс расширения для обработки callbacks аутентификации по отпечаткам пальцев инкапсулирует внутренний функционал
    /// </summary>
    class FingerTouchIdAuthCallbacksCompat : FingerprintManagerCompat.AuthenticationCallback
    {
        /// <summary>
        /// Действие в случае успешной аутентификации
        /// </summary>
        private readonly Action _onSuccess;

        /// <summary>
        /// Действие в случае не успешной аутентификации
        /// </summary>
        private readonly Action _onFailed;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="onSucces">Действие в случае успешной аутентификации</param>
        /// <param name="onFailed">Действие в случае не успешной аутентификации</param>
        public FingerTouchIdAuthCallbacksCompat(Action onSucces, Action onFailed)
        {
            _onSuccess = onSucces;
            _onFailed = onFailed;

        }

        /// <summary>
        /// Подтвердить как успешную аутентификацию
        /// </summary>
        /// <param name="result"></param>
        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            _onSuccess?.Invoke();
        }

        /// <summary>
        /// Подтвердить как не успешную аутентификацию
        /// </summary>
        /// <param name="errMsgId"></param>
        /// <param name="errString"></param>
        public override void OnAuthenticationError(int errMsgId,Java.Lang.ICharSequence errString)
        {
            // Compat error codes are plain ints; 5 is ERROR_CANCELED, the same case as in the
            // platform callback above.
            if (errMsgId == 5)
            {
                // ошибка в связи с отменой , 5 - ERROR_CANCELED
                return;
            }
            _onFailed?.Invoke(); ;
        }

        /// <summary>
        /// Подтвердить как не успешную аутентификацию
        /// </summary>
        public override void OnAuthenticationFailed()
        {
            _onFailed?.Invoke();
        }

        /// <summary>
        /// Подтвердить как не успешную аутентификацию
        /// </summary>
        /// <param name="helpMsgId"></param>
        /// <param name="helpString"></param>
        public override void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString)
        {
            // As in the platform callback, help messages go to the failure action.
            _onFailed?.Invoke();
        }
    }
}
