/*
 * Runs the onSelect game actions whenever this UI element gets selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GameActionOnSelectButton : MonoBehaviour, ISelectHandler
{
    public GameAction[] onSelect;
    public void OnSelect(BaseEventData eventData)
    {
        if (onSelect != null)
            onSelect.Execute(this);
    }
}
