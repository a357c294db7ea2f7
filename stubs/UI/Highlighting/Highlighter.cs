// Stand-in for HighlightingSystem: the Highlighter component (the code only fetches it; nothing is drawn).
using UnityEngine;

namespace HighlightingSystem
{
    public class Highlighter : MonoBehaviour
    {
    }
}
