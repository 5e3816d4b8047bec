/*
 * Strips Unity's seven-character "(Clone)" suffix from the name on wake.
 */
using UnityEngine;

namespace EulaFalseSon
{
    public class RemoveClone : MonoBehaviour
    {
        public void Awake()
        {
            name = name.Substring(0, name.Length - 7);
        }
    }
}
