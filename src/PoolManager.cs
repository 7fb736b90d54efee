/*
 * String-keyed registry of Pooler objects, built from Poolable entries set on the component.
 * GetPooler removes "(Clone)" from the key and, on the first request for a key that has a
 * Poolable, creates a child GameObject holding a Pooler that prefills itself. Keys without a
 * Poolable yield null. Init creates a pooler for every configured entry up front. Recycle sends an
 * object back to its BaseInstance's pooler or to the pool matching its name, and destroys it
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALDELIA
{
    public class PoolManager : MonoBehaviour
    {
        #region static member variables

        private static PoolManager _instance = null;

        public static PoolManager I
        {
            get { return _instance; }
        }

        public Poolable[] poolableTypes;

        #endregion

        #region properties
        public Dictionary<string, Pooler> poolers
        {
            get; set;
        }

        #endregion

        #region Unity

        /// <summary>
        /// A duplicate is destroyed and leaves _instance and its poolers as they were.
        /// </summary>
        public void Awake()
        {
            //singleton
            if (FindObjectsOfType(GetType()).Length > 1)
            {
                Debug.LogWarning("Multiple instances of " + GetType() + " found. Deleting this one.");
                Destroy(gameObject);
                return;
            }

            _instance = this;
            // The dictionary exists only after Awake, so GetPooler and Init must run after it.
            poolers = new Dictionary<string, Pooler>();
        }

        public void Init()
        {
            foreach (Poolable poolable in poolableTypes)
            {
                GetPooler(poolable.key);
            }
        }

        public Pooler GetPooler(string inPoolKey)
        {
            //make sure we dont have any (Clones) in our pooler key
            inPoolKey = inPoolKey.Replace("(Clone)", string.Empty);

            Poolable poolable = GetPoolableInfo(inPoolKey);

            //if pool doesnt exist, then create it
            if (!poolers.ContainsKey(inPoolKey) && poolable != null)
            {
                GameObject tempPoolerObject = new GameObject();
                tempPoolerObject.name = inPoolKey;
                tempPoolerObject.transform.parent = transform; //childed to poolers
                tempPoolerObject.transform.localPosition = Vector3.zero;

                Pooler temp = tempPoolerObject.AddComponent<Pooler>();
                temp.Init(poolable);
                poolers[inPoolKey] = temp;
                temp.key = inPoolKey;
            }

            Pooler pooler;
            poolers.TryGetValue(inPoolKey, out pooler);
            return pooler;
        }

        private Poolable GetPoolableInfo(string inPoolKey)
        {
            foreach (Poolable poolable in poolableTypes)
            {
                if (poolable.key == inPoolKey)
                {
                    return poolable;
                }
            }
            return null;
        }

        #endregion

        #region recycling

        public void Recycle(GameObject go)
        {
            if (go == null) return;

            // An object carrying a BaseInstance goes to the pooler stored on it; otherwise its
            // name picks the pool, and an object with no matching pool is destroyed.
            if (go.GetComponent<BaseInstance>() != null) go.GetComponent<BaseInstance>().pooler.Add(go);
            else if (GetPooler(go.name) != null) GetPooler(go.name).Add(go);
            else Destroy(go);
        }

        public void Recycle(MonoBehaviour mb)
        {
            if (mb == null) return;
            Recycle(mb.gameObject);
        }

        public void Recycle(Transform tf)
        {
            if (tf == null) return;
            Recycle(tf.gameObject);
        }

        #endregion
    }

    [System.Serializable]
    public class Poolable
    {
        public string key;
        public GameObject prefab;
        public int amountToSpawn;

        public Poolable() { }
    }
}
