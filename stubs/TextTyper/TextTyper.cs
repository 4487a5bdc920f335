// Stand-in for Red Blue Games' TextTyper: prints a text a few characters at a time over the frames.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RedBlueGames.Tools.TextTyper
{
    public class CharacterPrintedEvent : UnityEvent<char>
    {
    }

    public class TextTyper : MonoBehaviour
    {
        public UnityEvent PrintCompleted = new UnityEvent();
        public CharacterPrintedEvent CharacterPrinted = new CharacterPrintedEvent();
        public int CharacterDisplayEachTime = 1;

        int printed;
        float delay;
        float timer;
        bool paused;

        public string CurrentText { get; private set; } = "";
        public bool IsTyping { get; private set; }
        public string printingText => CurrentText;
        public bool IsFirstCharacter => printed > 0 && printed <= CharacterDisplayEachTime;
        public bool IsLastCharacter => printed >= CurrentText.Length;

        public void TypeText(string text, float printDelay = -1f)
        {
            CurrentText = text ?? "";
            delay = printDelay > 0f ? printDelay : 0.02f;
            printed = 0;
            timer = 0f;
            IsTyping = true;
            // The label gets the whole text at once and printed only counts characters, where
            // TextTyper reveals them on screen as it prints.
            var label = GetComponent<TMP_Text>();
            if (label != null)
            {
                label.text = CurrentText;
            }
        }

        public void Pause()
        {
            paused = true;
        }

        public void UnPause()
        {
            paused = false;
        }

        public void Cleanup()
        {
            IsTyping = false;
            printed = 0;
        }

        void Update()
        {
            if (!IsTyping || paused)
            {
                return;
            }
            timer += Time.deltaTime;
            while (IsTyping && timer >= delay)
            {
                timer -= delay;
                printed = Mathf.Min(CurrentText.Length, printed + Mathf.Max(1, CharacterDisplayEachTime));
                if (printed > 0)
                {
                    CharacterPrinted.Invoke(CurrentText[printed - 1]);
                }
                if (printed >= CurrentText.Length)
                {
                    IsTyping = false;
                    PrintCompleted.Invoke();
                }
            }
        }
    }
}
