// Stand-in for small Unity namespaces: UnityEngine.Analytics, UnityEngine.PostProcessing (stack v1), all inert.
namespace UnityEngine.Analytics
{
    public enum Gender
    {
        Male = 0,
        Female = 1,
        Unknown = 2,
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    public class ColorGradingModel
    {
        public struct BasicSettings
        {
            public float saturation;
            public float contrast;
        }

        public struct Settings
        {
            public BasicSettings basic;
        }

        public Settings settings { get; set; } = new Settings { basic = new BasicSettings { saturation = 1f, contrast = 1f } };
    }
}
