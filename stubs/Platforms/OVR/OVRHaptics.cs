// Stand-in for Oculus Utilities' OVRHaptics and OVRHapticsClip: no motor; each channel records the calls that reached it.
using StandIns.Platforms;

public static class OVRHaptics
{
    public static readonly OVRHapticsChannel LeftChannel = new OVRHapticsChannel();
    public static readonly OVRHapticsChannel RightChannel = new OVRHapticsChannel();

    public class OVRHapticsChannel
    {
        internal OVRHapticsChannel()
        {
            PlatformLoop.OnReset(() =>
            {
                StandInLastCall = null;
                StandInCallCount = 0;
            });
        }

        /// <summary>Record: the last call that reached this channel ("Queue", "Mix" or "Clear") and how many calls came.</summary>
        public string StandInLastCall { get; private set; }
        public int StandInCallCount { get; private set; }

        public void Queue(OVRHapticsClip clip)
        {
            Record("Queue", clip);
        }

        public void Mix(OVRHapticsClip clip)
        {
            Record("Mix", clip);
        }

        public void Clear()
        {
            Record("Clear", null);
        }

        private void Record(string call, OVRHapticsClip clip)
        {
            StandInLastCall = call;
            StandInCallCount++;
        }
    }
}

public class OVRHapticsClip
{
    public OVRHapticsClip()
    {
        Samples = new byte[0];
    }

    public OVRHapticsClip(int capacity)
    {
        Samples = new byte[capacity < 0 ? 0 : capacity];
    }

    public OVRHapticsClip(byte[] samples, int samplesCount)
    {
        Samples = new byte[samplesCount];
        System.Array.Copy(samples, Samples, samplesCount);
        Count = samplesCount;
    }

    public byte[] Samples { get; private set; }
    public int Count { get; private set; }
}
