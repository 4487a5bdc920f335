using UnityEngine;

// A string that is an I2 localization term
public class I2TermAttribute : PropertyAttribute
{
}
