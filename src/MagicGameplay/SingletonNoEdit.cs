using UnityEngine;

// A SingletonMagic that the inspector does not edit
public class SingletonNoEdit<T> : SingletonMagic<T> where T : MonoBehaviour
{
}
