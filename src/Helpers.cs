/*
 * Shared helpers for building prefabs and checking data. ClonePrefab copies a game object under
 * one inactive holder that survives scene loads, so the copy's components do not wake, and it can
 * serve as a new prefab. The With helpers add components and return the object for chaining. The
 * ThrowIf helpers stop on a bad element and report its index through ElementException, while
 * TryCatchThrow wraps any failure in FieldException.
 */
using System;
using UnityEngine;

namespace EulaFalseSon
{
    public static class Helpers
    {
        private static GameObject prefabHolder;

        public static GameObject ClonePrefab(GameObject gameObject)
        {
            // The holder is created once, on first use, and created again if it has been
            // destroyed.
            if (!prefabHolder)
            {
                prefabHolder = new GameObject("PrefabHolder");
                UnityEngine.Object.DontDestroyOnLoad(prefabHolder);

                // Because the parent is inactive, the clone's Awake methods, including
                // RemoveClone, do not run while it stays there.
                prefabHolder.SetActive(false);
            }

            var instance = UnityEngine.Object.Instantiate(gameObject, prefabHolder.transform);
            // The clone keeps its name now, but later instances made from it get the "(Clone)"
            // suffix stripped by this component.
            instance.AddComponent<RemoveClone>();
            instance.name = gameObject.name;
            return instance;
        }

        public static Transform GetChild(this Transform transform, int index, out Transform child)
        {
            // Returns the child and also outputs it, so it can be used inside a larger expression.
            return child = transform.GetChild(index);
        }

        public static GameObject WithComponent<T>(this GameObject gameObject, Action<T> modifier = null) where T : Component
        {
            var component = gameObject.AddComponent<T>();
            modifier?.Invoke(component);

            return gameObject;
        }

        public static GameObject WithTryComponent<T>(this GameObject gameObject, Action<T> modifier = null) where T : Component
        {
            // Nothing is added and modifier is not invoked when the object is missing or already
            // has a T. The object is returned either way.
            if (gameObject && !gameObject.GetComponent<T>())
            {
                var component = gameObject.AddComponent<T>();
                modifier?.Invoke(component);
            }

            return gameObject;
        }

        public static T ThrowIfEquals<T>(int index, string message, T value, T expected) where T : Enum
        {
            if (value.Equals(expected))
            {
                throw new ElementException(index, message);
            }

            return value;
        }

        public static T ThrowIfOutOfBounds<T>(int index, string message, T[] array, int elementIndex) where T : class
        {
            // A null array counts as out of bounds.
            if (array == null || array.Length <= elementIndex)
            {
                throw new ElementException(index, message);
            }

            return array[elementIndex];
        }

        public static T ThrowIfNull<T>(int index, string message, T value) where T : class
        {
            if (value == null)
            {
                throw new ElementException(index, message);
            }

            return value;
        }

        public static void TryCatchThrow(string message, Action action)
        {
            try
            {
                // A null action does nothing. Any exception is rethrown as FieldException with the
                // original as its inner exception, so nested calls build a chain of messages.
                action?.Invoke();
            }
            catch (Exception e)
            {
                throw new FieldException(message, e);
            }
        }
    }
}
