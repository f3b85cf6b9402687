// Stand-in for TextMeshPro's TMP_Text: a component that holds its text.
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] private string content = "";

        public string text
        {
            get => content;
            set => content = value;
        }
    }
}
