/*
 * Holds the runtime side of a JSON-backed model. It wraps a BaseJsonModel and links a parent and
 * child runtimes through reactive properties and collections. It builds a hierarchical path string
 * by walking up the parent chain. Initialize replaces every reactive member, so it must run before
 * anything subscribes. The protected UpdateIfNeeded overloads copy differing values and build up a
 * change flag. RefreshUIs forwards to the overridable ProcessRefreshUIs unless
 * BlockSubscriptionUpdates is set and force is false.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace ZALDELIA
{
    public class BaseRuntimeModel
    {
        protected BaseJsonModel _data;
        public BaseJsonModel Data { get { return _data; } }

        /// <summary>
        /// When true, RefreshUIs skips ProcessRefreshUIs unless it is called with force.
        /// </summary>
        protected bool BlockSubscriptionUpdates { set; get; }

        // MODEL
        public string BaseID { get { if (_data != null) return _data.id; else return string.Empty; } }

        public ReactiveProperty<string> ErrorsRP = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// When true, DataHierPath leaves out the trailing instance name, whether that is the
        /// override name or the data id; Initialize sets it from its argument.
        /// </summary>
        public bool noInstNameInDataHier=false;
        public ReactiveProperty<BaseRuntimeModel> ParentRuntimeRP;
        public ReactiveCollection<BaseRuntimeModel> ChildRuntimesRC = new ReactiveCollection<BaseRuntimeModel>();
        public ReactiveCollection<BaseRuntimeModel> AllModifierRuntimesRC = new ReactiveCollection<BaseRuntimeModel>();
        /// <summary>
        /// Collects the direct children first, then each child's descendants recursively. Example:
        /// A has children B and C, and B has child D; A's list is [B, C, D]. A runtime that is a
        /// child of two runtimes in the tree appears twice.
        /// </summary>
        public List<BaseRuntimeModel> allChildrenRuntimes
        {
            get
            {
                List<BaseRuntimeModel> result = ChildRuntimesRC.ToList();

                foreach(BaseRuntimeModel br in ChildRuntimesRC)
                {
                    result.AddRange(br.allChildrenRuntimes.ToList());
                }

                return result;
            }
        }
        /// <summary>
        /// Runs the same traversal as allChildrenRuntimes, then keeps only the first runtime for
        /// each BaseID by comparing against every kept entry, so the cost grows with the square of
        /// the count. Runtimes with null data all share the empty BaseID, so only the first of them
        /// survives.
        /// </summary>
        public List<BaseRuntimeModel> allUniqueChildrenRuntimes
        {
            get
            {
                List<BaseRuntimeModel> result = ChildRuntimesRC.ToList();

                foreach (BaseRuntimeModel br in ChildRuntimesRC)
                {
                    result.AddRange(br.allChildrenRuntimes.ToList());
                }

                List<BaseRuntimeModel> uniqueRes = new List<BaseRuntimeModel>();

                foreach(BaseRuntimeModel runtime in result)
                {
                    bool found = false;
                    foreach (BaseRuntimeModel ur in uniqueRes)
                    {
                        if (ur.BaseID == runtime.BaseID) { found = true; break; }
                    }

                    if (!found) { uniqueRes.Add(runtime); }
                }

                return uniqueRes;
            }
        }

        /// <summary>
        /// _overrideDataHierName replaces the data id as the last path segment.
        /// _dataHierPathPrefixNoParent is used in place of the parent-joined prefix when there is
        /// no parent.
        /// </summary>
        protected string _overrideDataHierName;
        protected string _dataHierPathPrefix;
        protected string _dataHierPathPrefixNoParent;

        /// <summary>
        /// Returns the prefix with all spaces removed, or empty when no prefix is set.
        /// </summary>
        public string DataHierPathPrefixName
        {
            get
            {
                if (_dataHierPathPrefix != null) { return _dataHierPathPrefix.Replace(" ", string.Empty); }
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds the parent's full DataHierPath, then this prefix, then the instance name.
        /// Example: parent path "World/", prefix "Items/" and id "sword" give "World/Items/sword".
        /// An empty prefix drops the parent's path entirely, and with no prefixes the result is
        /// just the instance name or empty. Each call recomputes the whole chain up to the root.
        /// </summary>
        public string DataHierPath
        {
            get
            {
                string result = string.Empty;

                if (!string.IsNullOrEmpty(_dataHierPathPrefixNoParent) && (ParentRuntimeRP == null || ParentRuntimeRP.Value == null))
                {
                    result = _dataHierPathPrefixNoParent;
                }
                else if (!string.IsNullOrEmpty(_dataHierPathPrefix))
                {
                    if(ParentRuntimeRP != null && ParentRuntimeRP.Value != null)
                    {
                        result = string.Format("{0}{1}", ParentRuntimeRP.Value.DataHierPath, _dataHierPathPrefix);
                    }
                    else
                    {
                        result = _dataHierPathPrefix;
                    }
                }

                if (!noInstNameInDataHier)
                {
                    if (!string.IsNullOrEmpty(_overrideDataHierName))
                    {
                        result += _overrideDataHierName;
                    }
                    else if (_data != null) { result += _data.id; }
                }

                return result;
            }
        }

        public BaseRuntimeModel()
        {
        }

        /// <summary>
        /// Fresh instances replace the reactive members, so subscriptions made on the old ones no
        /// longer see changes; subscribe after this call.
        /// </summary>
        public virtual void Initialize(BaseRuntimeModel parent, bool noInstNameInDataHier = false)
        {
            ErrorsRP = new ReactiveProperty<string>(string.Empty);
            ParentRuntimeRP = new ReactiveProperty<BaseRuntimeModel>(parent);
            ChildRuntimesRC = new ReactiveCollection<BaseRuntimeModel>();
            AllModifierRuntimesRC = new ReactiveCollection<BaseRuntimeModel>();
            this.noInstNameInDataHier = noInstNameInDataHier;
        }

        public void RefreshUIs(bool force=false)
        {
            if(force || !BlockSubscriptionUpdates)
                ProcessRefreshUIs();            
        }
        /// <summary>
        /// The base version only logs a warning that names the concrete type.
        /// </summary>
        public virtual void ProcessRefreshUIs() { Debug.LogWarningFormat("BaseRuntimeModel.ProcessRefreshUIs() is not reimplemented for {0}", GetType()); }

        /// <summary>
        /// Copies the remote value when it differs; shouldUpdate stays true once any field in a
        /// chain of calls changed.
        /// </summary>
        protected bool UpdateIfNeeded(ref bool shouldUpdate, ref string localArg, string remoteArg)
        {
            // Uses string equality, so two nulls count as equal, while null versus empty counts as
            // a change.
            bool result = localArg != remoteArg;

            shouldUpdate |= result;
            if(localArg != remoteArg) { localArg = remoteArg; }

            return result;
        }

        protected bool UpdateIfNeeded(ref bool shouldUpdate, ref List<string> localArg, List<string> remoteArg)
        {
            bool result = ListsDifferent(localArg, remoteArg);

            shouldUpdate |= result;
            // Assigns the remote reference, so afterwards both sides hold the same list object.
            if (result) { localArg = remoteArg; }

            return result;
        }

        protected bool UpdateIfNeeded(ref bool shouldUpdate, ref Dictionary<string, string> localArg, Dictionary<string, string> remoteArg)
        {
            bool result = DictionariesDifferent(localArg, remoteArg);

            shouldUpdate |= result;
            // As with the list overload, the remote dictionary object itself is stored.
            if (result) { localArg = remoteArg; }

            return result;
        }

        /// <summary>
        /// Order-sensitive: ["a","b"] versus ["b","a"] is a difference. Two nulls are equal, but
        /// null versus an empty list is a difference.
        /// </summary>
        protected bool ListsDifferent(List<string> list1, List<string> list2)
        {
            if (list1 == null && list2 != null) { return true; }
            if (list1 != null && list2 == null) { return true; }
            if (list1 == null && list2 == null) { return false; }

            if (list1.Count != list2.Count) { return true; }

            for(int i = 0; i < list1.Count; i++)
            {
                if (list1[i] != list2[i]) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Order-insensitive. When the counts are equal and every key of dict1 is in dict2 with the
        /// same value, dict2 cannot hold extra keys, so the dictionaries match.
        /// </summary>
        protected bool DictionariesDifferent(Dictionary<string, string> dict1, Dictionary<string, string> dict2)
        {
            if (dict1 == null && dict2 != null) { return true; }
            if (dict1 != null && dict2 == null) { return true; }
            if (dict1 == null && dict2 == null) { return false; }

            if (dict1.Count != dict2.Count) { return true; }

            foreach(string key in dict1.Keys)
            {
                if (!dict2.ContainsKey(key)) { return true; }
                if (dict1[key] != dict2[key]) { return true; }
            }

            return false;
        }
    }
}
