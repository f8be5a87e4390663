using Xunit;

namespace NorsaTec.Tests
{
    /// <summary>
    /// Tests that run on the phone stand-in share one device and Xamarin.Forms' global state, so they
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("Device", DisableParallelization = true)]
    public class DeviceCollection
    {
    }
}
