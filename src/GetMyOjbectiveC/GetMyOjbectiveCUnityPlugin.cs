/*
 * Declares an empty MonoBehaviour in its own namespace, with no fields or behaviour.
 */
using UnityEngine;

namespace GetMyOjbectiveC
{
    internal class GetMyOjbectiveCUnityPlugin : MonoBehaviour
    {
       
        


    }
}
