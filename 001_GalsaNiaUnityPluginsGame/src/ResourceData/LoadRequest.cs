/*
 * Polling wrappers around asynchronous asset bundle loads. Update returns false while the load
 * runs; once it is done, Update hands the asset to the stored callback and returns true. The
 * speech variant also passes back its leaf id.
 */
using System;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.ResourceData
{
    public class LoadRequest<T> : LoadRequest where T : UnityEngine.Object
    {
        private AssetBundleRequest _request;
        private Action<T> _result;
        public LoadRequest(AssetBundleRequest request, Action<T> result)
        {
            _request = request;
            _result = result;
        }

        /// <summary>
        /// Each call made after completion invokes the callback again, so a poller must drop the
        /// request once Update returns true. The 'as T' cast turns an asset of the wrong type into
        /// null.
        /// </summary>
        public bool Update()
        {
            if (_request.isDone)
            {
                _result(_request.asset as T);
                return true;
            }
            return false;
        }
    }
    public class SpeechLoadRequest : LoadRequest
    {
        private string _leafId;
        private AssetBundleRequest _request;
        private Action<string, AudioClip> _result;
        public SpeechLoadRequest(string leafId, AssetBundleRequest request, Action<string, AudioClip> result)
        {
            _leafId = leafId;
            _request = request;
            _result = result;
        }

        public bool Update()
        {
            if (_request.isDone)
            {
                _result(_leafId, _request.asset as AudioClip);
                return true;
            }
            return false;
        }
    }
}
