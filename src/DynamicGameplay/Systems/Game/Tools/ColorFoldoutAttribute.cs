using UnityEngine;

// Draws the fields from this one on in a foldout of the given colors
public class ColorFoldoutAttribute : PropertyAttribute
{
    public string backgroundColor;
    public string textColor;

    public ColorFoldoutAttribute(string backgroundColor, string textColor)
    {
        this.backgroundColor = backgroundColor;
        this.textColor = textColor;
    }
}
