// Stand-in for AndroidX (AppCompat, Core, Lifecycle, CameraX) and Guava's ListenableFuture: only what the
// app's Android code uses. The device's camera is there but sees nothing: it delivers no frames, so a code is
// read from a gallery picture.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Google.Common.Util.Concurrent;
using Java.Lang;
using Java.Util.Concurrent;

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture : IFuture
    {
        void AddListener(IRunnable listener, IExecutor executor);
    }

    /// <summary>A future that is already done with its value.</summary>
    internal sealed class DoneFuture : Java.Lang.Object, IListenableFuture
    {
        private readonly Java.Lang.Object _value;

        public DoneFuture(Java.Lang.Object value)
        {
            _value = value;
        }

        public Java.Lang.Object Get() => _value;

        public void AddListener(IRunnable listener, IExecutor executor) => executor.Execute(listener);
    }
}

namespace AndroidX.Lifecycle
{
    public interface ILifecycleOwner
    {
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity, AndroidX.Lifecycle.ILifecycleOwner
    {
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static IExecutor GetMainExecutor(Context context) => new MainExecutor();

        private sealed class MainExecutor : Java.Lang.Object, IExecutor
        {
            public void Execute(IRunnable command) => Looper.MainLooper.Post(command.Run);
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) =>
            res.GetDrawable(id, theme);
    }
}

namespace AndroidX.Core.Graphics
{
    internal static class Placeholder
    {
    }
}

namespace AndroidX.Core.View
{
    internal static class Placeholder
    {
    }
}

namespace AndroidX.Camera.Core
{
    public interface ICameraControl
    {
        IListenableFuture EnableTorch(bool torch);
    }

    public interface ICamera
    {
        ICameraControl CameraControl { get; }
    }

    public interface IImageInfo
    {
        int RotationDegrees { get; }
    }

    public interface IImageProxy
    {
        IImageInfo ImageInfo { get; }

        Android.Graphics.Bitmap ToBitmap();

        void Close();
    }

    public sealed class CameraSelector : Java.Lang.Object
    {
        public static CameraSelector DefaultBackCamera { get; } = new CameraSelector();
    }

    public abstract class UseCase : Java.Lang.Object
    {
        public ICamera Camera { get; internal set; }
    }

    public sealed class Preview : UseCase
    {
        public ISurfaceProvider SurfaceProvider { get; private set; }

        public void SetSurfaceProvider(ISurfaceProvider surfaceProvider) => SurfaceProvider = surfaceProvider;

        public interface ISurfaceProvider
        {
        }

        public sealed class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The size is ignored in this stub, unlike CameraX, where it sets the resolution the
            /// use case aims for.
            /// </summary>
            public Builder SetTargetResolution(Size size) => this;

            public Preview Build() => new Preview();
        }
    }

    public sealed class ImageAnalysis : UseCase
    {
        public IAnalyzer Analyzer { get; private set; }

        /// <summary>
        /// The executor is ignored and nothing in this stub calls the analyzer, unlike CameraX,
        /// which runs it on that executor for each frame.
        /// </summary>
        public void SetAnalyzer(IExecutor executor, IAnalyzer analyzer) => Analyzer = analyzer;

        public interface IAnalyzer
        {
            void Analyze(IImageProxy image);
        }

        public sealed class Builder : Java.Lang.Object
        {
            public Builder SetTargetResolution(Size size) => this;

            public ImageAnalysis Build() => new ImageAnalysis();
        }
    }
}

namespace AndroidX.Camera.View
{
    public class PreviewView : Android.Views.ViewGroup, AndroidX.Camera.Core.Preview.ISurfaceProvider
    {
        public PreviewView(Context context) : base(context)
        {
        }

        public AndroidX.Camera.Core.Preview.ISurfaceProvider SurfaceProvider => this;
    }
}

namespace AndroidX.Camera.Lifecycle
{
    using AndroidX.Camera.Core;

    public sealed class ProcessCameraProvider : Java.Lang.Object
    {
        private static readonly ProcessCameraProvider s_instance = new ProcessCameraProvider();
        private readonly List<UseCase> _bound = new List<UseCase>();

        /// <summary>
        /// The future is already done, so a listener runs at once on its executor; in CameraX it
        /// completes when the provider is ready.
        /// </summary>
        public static IListenableFuture GetInstance(Context context) => new DoneFuture(s_instance);

        /// <summary>
        /// Owner and selector are ignored here, so no lifecycle stops the camera, unlike CameraX,
        /// which binds use cases to the owner's lifecycle.
        /// </summary>
        public ICamera BindToLifecycle(AndroidX.Lifecycle.ILifecycleOwner lifecycleOwner, CameraSelector cameraSelector, params UseCase[] useCases)
        {
            var camera = new BackCamera();
            foreach (var useCase in useCases)
            {
                useCase.Camera = camera;
                _bound.Add(useCase);
            }
            return camera;
        }

        public void UnbindAll()
        {
            foreach (var useCase in _bound)
                useCase.Camera = null;
            _bound.Clear();
        }

        private sealed class BackCamera : Java.Lang.Object, ICamera, ICameraControl
        {
            public ICameraControl CameraControl => this;

            public IListenableFuture EnableTorch(bool torch)
            {
                Phone.TorchOn = torch;
                return new DoneFuture(null);
            }
        }
    }
}
