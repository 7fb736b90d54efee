using UnityEngine;

namespace ZALDELIA
{
    /// <summary>
    /// Pooled objects are kept as child objects of this one, so childCount is the number of free
    /// items.
    /// </summary>
    public class Pooler : MonoBehaviour
    {
        #region editor variables

        public GameObject prefab = null;
        public int poolSize = 0;
        public string key;

        #endregion

        #region private variables

        private int _poolersLayer = 0;

        #endregion

        #region properties
        public bool allowRegenerate
        {
            get; set;
        }
        #endregion

        #region unity functions

        public void Awake()
        {
            //get layer to set pooler instantiate in
            _poolersLayer = LayerMask.NameToLayer("Poolers");
            // Falls back to the default layer when no "Poolers" layer is defined.
            if (_poolersLayer < 0) _poolersLayer = 0;
            allowRegenerate = false;
        }

        public void Init(Poolable poolable)
        {
            prefab = poolable.prefab;
            poolSize = poolable.amountToSpawn;

            // Fills the pool up to amountToSpawn, counting objects already present.
            while (transform.childCount < poolable.amountToSpawn)
            {
                GameObject tempObject = Instantiate(poolable.prefab);
                Add(tempObject);
                if (tempObject.GetComponent<BaseInstance>() != null) tempObject.GetComponent<BaseInstance>().pooler = this;
            }
        }

        public void Update()
        {
            if (allowRegenerate)
            {
                // Only when allowRegenerate is on, refills one object per frame until IsFull,
                // which keeps instantiation from spiking in a single frame.
                if (!IsFull())
                {
                    GameObject ob = Instantiate(prefab);
                    Add(ob);
                }
                else
                {
                    allowRegenerate = false;
                }
            }
        }

        #endregion

        #region add recycle items

        public bool IsEmpty()
        {
            return (transform.childCount <= 0);
        }

        public bool IsFull()
        {
            return gameObject.transform.childCount >= poolSize;
        }

        public void Add(Transform transform)
        {
            if (transform == null) return;
            Add(transform.gameObject);
        }

        public void Add(MonoBehaviour monoBehaviour)
        {
            if (monoBehaviour == null) return;
            Add(monoBehaviour.gameObject);
        }

        public void Add(GameObject go)
        {
            if (go != null && go.transform != null)
            {
                go.transform.SetParent(gameObject.transform, false);
                go.transform.localPosition = Vector3.zero;
                go.SetLayerRecursively(_poolersLayer);
            }
        }

        #endregion

        #region get items

        /// <summary>
        /// Gets an object from the pooler, or instantiates a new one from the prefab if the pooler is empty.
        /// </summary>
        /// <param name="layerMaskIndex"> The index of the layer required. A negative value keeps the current layer </param>
        /// <returns> A gameObject that has been extricated from this pooler, and has its layer changed to that provided </returns>
        public GameObject Pop(int layerMaskIndex = -1)
        {
            GameObject popItem = null;

            if (IsEmpty())
            {
                // With no prefab set, an empty pool returns null, and the generic Pop then throws
                // on GetComponent.
                if (!prefab) { return null; }
                // The pool grows by one on demand, so IsFull later counts this object as part of
                // the pool.
                poolSize++;
                popItem = Instantiate(prefab);
            }
            else
            {
                popItem = New();
            }

            if (layerMaskIndex >= 0) popItem.SetLayerRecursively(layerMaskIndex);

            //must set pooler before initting
            if (popItem.GetComponent<BaseInstance>() != null) popItem.GetComponent<BaseInstance>().pooler = this;

            return popItem;
        }

        public GameObject Pop(string layerMaskName)
        {
            return Pop(LayerMask.NameToLayer(layerMaskName));
        }

        public T Pop<T>(int layerMaskIndex = -1) where T : Component
        {
            // Returns null when the object has no T component.
            return Pop(layerMaskIndex).GetComponent<T>();
        }

        /// <summary>
        /// Gets the first pooled object and detaches it from the pooler's hierarchy
        /// </summary>
        public GameObject New()
        {
            // The caller must make sure the pool is not empty; GetChild(0) throws on an empty
            // pool.
            GameObject popItem = transform.GetChild(0).gameObject;
            popItem.transform.SetParent(null, false);

            return popItem;
        }

        public void Clear()
        {
            while (transform.childCount > 0)
            {
                // The object is detached before Destroy because Destroy is deferred, and otherwise
                // childCount would never drop and the loop would not end.
                GameObject popItem = transform.GetChild(0).gameObject;
                popItem.transform.SetParent(null, false);
                Destroy(popItem);
            }
        }

        #endregion

    }

}
