/*
 * Empty MonoBehaviour; no members or behaviour defined.
 */
using UnityEngine;
using fastJSON;

namespace Mineria.Utils
{
    public class DebugLogWindow : MonoBehaviour
    {

    }
}
