/*
 * Holds a string type for other code to read from a GameObject.
 */
using UnityEngine;
[HelpURL("http://wiki.example/w/page/114830641/FX%20Workflow")]
public class GroundFXInfo:MonoBehaviour{public string type;}
