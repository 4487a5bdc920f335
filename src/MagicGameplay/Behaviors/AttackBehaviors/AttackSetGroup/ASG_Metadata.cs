/*
 * Serializable settings: icon size, category line height and category names.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ASG_Metadata
{
    public float iconSize = 50f;

    public int categorieLineHeight = 30;

    public List<string> Categories = new List<string>();
}
