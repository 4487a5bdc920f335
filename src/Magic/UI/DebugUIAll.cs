/*
 * Each late update rebuilds the debug panel's text from the dictionary that scripts fill. It
 * writes one "key: value" line per entry and reuses one StringBuilder to do it.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

namespace Magic.UI
{
    // The debug panel: shows, one line each, the value that each script writes in its entry
    public class DebugUIAll : UIModule
    {
        public TMP_Text text;

        public Dictionary<string, DebugUIDataStruc> DebugScriptToUiText { get; } = new Dictionary<string, DebugUIDataStruc>();

        private readonly StringBuilder builder = new StringBuilder();

        private void LateUpdate()
        {
            if (!text)
            {
                return;
            }
            builder.Clear();
            foreach (KeyValuePair<string, DebugUIDataStruc> entry in DebugScriptToUiText)
            {
                // An entry whose value is null still gets its line, with nothing after the colon.
                builder.Append(entry.Key).Append(": ").Append(entry.Value?.value).Append('\n');
            }
            text.text = builder.ToString();
        }
    }
}
