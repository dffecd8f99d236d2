/*
 * Keeps an ordered list of IMedia items and forwards Init, Play, Pause and Stop to the one at
 * index _current, which starts at 0 and is set back to 0 by Clear. Each forwarding call and
 * CurrentMedia check the index first, so on an empty list they do nothing or return null.
 */
using System;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Media
{
	internal class MediaPlayer
    {
        private List<IMedia> _mediaList = new List<IMedia>();
        private int _current = 0;

        public void Add(IMedia media)
        {
            _mediaList.Add(media);
        }

        public void Clear()
        {
            _mediaList.Clear();
            _current = 0;
        }

        public void Init()
        {
            if (_current >= 0 && _current < _mediaList.Count)
            {
                _mediaList[_current].Init();
            }
        }

        public void Play()
        {
            if (_current >= 0 && _current < _mediaList.Count)
            {
                _mediaList[_current].Play();
            }
        }

        public void Pause()
        {
            if (_current >= 0 && _current < _mediaList.Count)
            {
                _mediaList[_current].Pause();
            }
        }

        public void Stop()
        {
            if (_current >= 0 && _current < _mediaList.Count)
            {
                _mediaList[_current].Stop();
            }
        }

        public bool isPlaying
        {
            // Unlike the other members this checks every item in the list, not just the current
            // one, and it is false for an empty list.
            get { return _mediaList.Exists((IMedia media) => media.isPlaying); }
        }

        public IMedia CurrentMedia
        {
            get
            {
                if (_current >= 0 && _current < _mediaList.Count)
                {
                    return _mediaList[_current];
                }

                return null;
            }
        }
    }
}
