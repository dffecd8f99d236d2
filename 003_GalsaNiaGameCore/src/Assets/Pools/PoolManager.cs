using System.Collections;
using System.Collections.Generic;
using GalsaNia.Game.Core.Game;
using GalsaNia.StateChart.Engine;

namespace GalsaNia.Game.Core.Assets.Pools
{
    /// <summary>
    /// The loaded chapter's asset pools, serving assets by id to the whole game; while pools are
    /// added, Asset.Find looks assets up here.
    /// </summary>
    public class PoolManager
    {
        private static PoolManager _instance;

        private readonly List<BaseAssetPool> _pools = new List<BaseAssetPool>();
        private GameState _currentGameState;

        public static PoolManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PoolManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The state the items and characters take their current state from; setting it binds
        /// them all to it.
        /// </summary>
        public GameState CurrentGameState
        {
            get { return _currentGameState; }
            set
            {
                _currentGameState = value;
                if (value == null)
                {
                    return;
                }
                foreach (BaseAssetPool pool in _pools)
                {
                    foreach (Asset asset in pool.GetAssets())
                    {
                        ItemAsset item = asset as ItemAsset;
                        if (item != null)
                        {
                            item.BindState(value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the pool, replacing one of the same type.
        /// </summary>
        public void AddPool(BaseAssetPool pool)
        {
            _pools.RemoveAll(p => p.GetType() == pool.GetType());
            _pools.Add(pool);
            Asset.Lookup = GetAssetById;
        }

        /// <summary>
        /// The pools in the order they were added.
        /// </summary>
        public IEnumerable<BaseAssetPool> GetPools()
        {
            return _pools.ToArray();
        }

        /// <summary>
        /// Null when no such pool was added.
        /// </summary>
        public T GetPool<T>() where T : BaseAssetPool
        {
            foreach (BaseAssetPool pool in _pools)
            {
                T typed = pool as T;
                if (typed != null)
                {
                    return typed;
                }
            }
            return null;
        }

        public bool HasPool<T>() where T : BaseAssetPool
        {
            return GetPool<T>() != null;
        }

        /// <summary>
        /// The first pool holding the id; null when none does.
        /// </summary>
        public BaseAssetPool GetPoolByAssetId(string id)
        {
            return _pools.Find(pool => pool.HasAsset(id));
        }

        /// <summary>
        /// Null when no pool holds the id.
        /// </summary>
        public Asset GetAssetById(string id)
        {
            BaseAssetPool pool = GetPoolByAssetId(id);
            return pool == null ? null : pool.GetAssetById(id);
        }

        /// <summary>
        /// Starts the assets' logic for the context, one state chart per step: an instance still
        /// running is stopped first, so each starts from its initial state. After the start, the
        /// chart's properties are copied into the asset's logic.
        /// </summary>
        public IEnumerator AsyncStartAssets(GameContext context)
        {
            if (context.GameState != null && context.GameState != _currentGameState)
            {
                CurrentGameState = context.GameState;
            }
            HashSet<StateChartInstance> started = new HashSet<StateChartInstance>();
            foreach (BaseAssetPool pool in _pools.ToArray())
            {
                foreach (KeyValuePair<Asset, StateChartInstance> entry in pool.GetLogicEntries())
                {
                    StateChartInstance instance = entry.Value;
                    if (started.Add(instance))
                    {
                        instance.Stop();
                        instance.Start();
                    }
                    foreach (KeyValuePair<string, object> property in instance.Properties)
                    {
                        entry.Key.Logic.SetProperty(property.Key, property.Value);
                    }
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Stops the logic of all assets.
        /// </summary>
        public void StopAssets()
        {
            foreach (BaseAssetPool pool in _pools)
            {
                foreach (KeyValuePair<Asset, StateChartInstance> entry in pool.GetLogicEntries())
                {
                    entry.Value.Stop();
                }
            }
        }

        /// <summary>
        /// Drops all pools, their assets and the state chart instances.
        /// </summary>
        public void Unload()
        {
            foreach (BaseAssetPool pool in _pools)
            {
                pool.Clear();
            }
            _pools.Clear();
            _currentGameState = null;
            StateChartPool.Clear();
            Asset.Lookup = null;
        }
    }
}
