// Stand-in for Unity's engine (UnityEngine), not the engine itself: a plain scene of GameObjects and
// their components, with only the members that the plug-in, the example and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static GameObject Instantiate(GameObject original) =>
            Instantiate(original, original.transform.localPosition, original.transform.localRotation, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(original, parent, map);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.name += "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            copy.Wake();
            return copy;
        }

        /// <summary>
        /// Destroys a whole GameObject, the only kind destroyed here: OnDestroy runs on its awakened
        /// behaviours and its children's, then it leaves the scene with its coroutines.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var gameObject = (GameObject)obj;
            List<GameObject> tree = gameObject.Tree().ToList();
            foreach (MonoBehaviour behaviour in tree.SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
            {
                if (behaviour.awake)
                {
                    behaviour.Send("OnDestroy");
                }
            }
            Scene.routines.RemoveAll(r => tree.Contains(r.owner.gameObject));
            gameObject.transform.SetParent(null);
            Scene.roots.Remove(gameObject);
        }

        private static GameObject CopyTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                map[component] = copy.Attach(component.GetType());
            }
            foreach (Transform child in original.transform)
            {
                CopyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        /// <summary>
        /// Copies the public fields as Unity's serializer does: references into the copied hierarchy
        /// point at the copies, lists and one-dimensional arrays are new (empty where null), other
        /// classes are fresh instances, and multi-dimensional arrays are not serialized.
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!field.FieldType.IsArray || field.FieldType.GetArrayRank() == 1)
                {
                    field.SetValue(target, CopyValue(field.GetValue(source), field.FieldType, map));
                }
            }
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                return value != null && map.TryGetValue((Object)value, out Object copy) ? copy : value;
            }
            if (type.IsArray)
            {
                var source = (Array)value ?? Array.CreateInstance(type.GetElementType(), 0);
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    array.SetValue(CopyValue(source.GetValue(i), type.GetElementType(), map), i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value ?? list)
                {
                    list.Add(CopyValue(item, type.GetGenericArguments()[0], map));
                }
                return list;
            }
            if (type.IsClass && type != typeof(string))
            {
                object fresh = Activator.CreateInstance(type);
                if (value != null)
                {
                    CopyFields(value, fresh, map);
                }
                return fresh;
            }
            return value;
        }
    }
}
