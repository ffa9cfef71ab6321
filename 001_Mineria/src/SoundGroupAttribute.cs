/*
 * Declares an empty PropertyAttribute with no data, used only as a marker.
 */
using UnityEngine;

public class SoundGroupAttribute
    : PropertyAttribute
{

}
