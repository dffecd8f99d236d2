/*
 * Shows one notification at a time from a queue kept sorted by ascending priority value, so lower
 * values are shown first. While a notification is current, game interaction is blocked, the
 * application is paused, and escape and back are captured at priority 10 so they do not reach
 * other handlers. Showing is deferred while the application or a scene is loading: a pending flag
 * is set, and OnUpdate retries each update until loading ends. Removing or clearing the current
 * notification either shows the next one or undoes the block, pause and input registration.
 */
using GalsaNia.UnityPlugins.Game.InputProvider;
using GalsaNia.UnityPlugins.Game.Notification;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.View;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
    [RequireApplicationComponent(typeof(NotificationView))]
    public class NotificationManager : AbstractApplicationComponent
    {
        /// <summary>
        /// Holds waiting notifications only; the one on screen is in _currentNotification.
        /// </summary>
        private List<INotificationData> _notificationQueue;
        private INotificationData _currentNotification;
        /// <summary>
        /// Guards against registering the escape and back handlers twice while notifications keep
        /// arriving.
        /// </summary>
        private bool _active;
        private bool _notificationPending;

        private AbstractStreamingChapterLoader _streamingChapterLoader;

        public NotificationManager(AbstractGameApplication application) : base(application)
        {
            _notificationQueue = new List<INotificationData>();
            // Null when the chapter loader is not a streaming one; the cancel step in
            // ShowNextNotification is then skipped.
            _streamingChapterLoader = application.ChapterLoader as AbstractStreamingChapterLoader;
        }

        public override void Init()
        {
            base.Init();

            // Notifications added before initialization were held back by ShowNextNotification's
            // IsInitialized check; they are shown now.
            if (_notificationQueue.Count > 0)
            {
                ShowNextNotification();
            }
        }

        public void AddNotification(INotificationData notification)
        {
            // The duplicate check covers only the queue, so adding the notification currently on
            // screen queues it again.
            if (_notificationQueue.Contains(notification))
            {
                return;
            }

            _notificationQueue.Add(notification);
            // OrderBy is stable, so notifications of equal priority keep their arrival order.
            _notificationQueue = _notificationQueue
                .OrderBy(n => n.GetPriority())
                .ToList();

            // start showing next notification, if there isn't anything being shown
            if (_currentNotification == null)
            {
                ShowNextNotification();
                return;
            }

            // Preemption: with the current at priority 5 and a new one at 2, the current is
            // requeued and the queue head is shown. That head is the new notification, or an even
            // lower value already waiting.
            if (_currentNotification.GetPriority() > notification.GetPriority())
            {
                _notificationQueue.Add(_currentNotification);
                _notificationQueue = _notificationQueue
                    .OrderBy(n => n.GetPriority())
                    .ToList();

                ShowNextNotification();
            }
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            if (_notificationPending)
            {
                _notificationPending = false;
                ShowNextNotification();
            }
        }

        /// <summary>
        /// Also called with an empty queue, in which case nothing is shown but the input handlers
        /// are still registered.
        /// </summary>
        private void ShowNextNotification()
        {
            if (!IsInitialized)
            {
                return;
            }

            if (Application.ApplicationState == ApplicationState.Loading || Application.SceneManager.IsLoading)
            {
                // A running streaming chapter install is cancelled while a notification waits to
                // be shown.
                if (_streamingChapterLoader != null && _streamingChapterLoader.IsInstalling)
                {
                    _streamingChapterLoader.CancelLoadChapterAsync();
                }
                _notificationPending = true;
                return;
            }

            _notificationPending = false;

            if (_notificationQueue.Count > 0)
            {
                // Taking index 0 of the sorted queue gives the lowest priority value.
                _currentNotification = _notificationQueue[0];
                _notificationQueue.RemoveAt(0);

                _currentNotification.SetContext(this);

				if ( Application.GameControl != null ) {
					Application.GameControl.BlockInteraction(BlockOperations.Notification);
				}
                Application.NotificationView.Show(_currentNotification);
                Application.Pause(PauseOperations.Notification);
                UnityEngine.Debug.Log("[Notifications] Show \"" + _currentNotification.GetContentLocaKey() + "\". In Queue: " +
                    _notificationQueue.Count + ": " + string.Join(", ", _notificationQueue.Select(elem => {
                        return elem.GetContentLocaKey();
                    }).ToArray()));
            }

            if (!_active)
            {
                _active = true;
                Application.InputManager.RegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.RegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
            }
        }

        /// <summary>
        /// The loop removes every occurrence, since List.Remove deletes only the first match per
        /// call.
        /// </summary>
        public void RemoveNotification(INotificationData notification)
        {
            do
            {
            } while (_notificationQueue.Remove(notification));

            UnityEngine.Debug.Log("[Notifications] Remove \"" + notification.GetContentLocaKey() + "\". In Queue: " +
                _notificationQueue.Count + ": " + string.Join(", ", _notificationQueue.Select(elem => {
                    return elem.GetContentLocaKey();
                }).ToArray()));

            // Removing a notification that is not on screen only shortens the queue.
            if (_currentNotification == notification)
            {
                if (_notificationQueue.Count > 0)
                {
                    ShowNextNotification();
                }
                else
                {
                    _currentNotification = null;
                    Application.NotificationView.Hide();
                    if (Application.GameControl != null)
                    {
                        Application.GameControl.UnblockInteraction(BlockOperations.Notification);
                    }
                    Application.UnPause(PauseOperations.Notification);
                    Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                    Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);

                    _active = false;
                }
            }
        }

        /// <summary>
        /// Consumes escape and back while a notification is shown. Otherwise it unregisters itself
        /// and lets lower-priority handlers run.
        /// </summary>
        private bool OnEscapeActionHandler(InputAction action, InputManager.InputState inputState, bool handled)
        {
            if (_currentNotification != null)
            {
                return true;
            }
            else
            {
                Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);
                return false;   // If notifications are not handling anything, the next handler may handle the action
            }
        }

        /// <summary>
        /// Does not consider the notification currently shown.
        /// </summary>
        internal bool HasNotification(INotificationData notification)
        {
            return _notificationQueue.Contains(notification);
        }

        /// <summary>
        /// Teardown only happens if something is on screen; otherwise only the queue is emptied.
        /// </summary>
        public void ClearAllNotifications()
        {
            UnityEngine.Debug.Log("[Notifications] Clear all notifications");
            _notificationQueue.Clear();

            if (_currentNotification != null)
            {
                _currentNotification = null;
                Application.NotificationView.Hide();
                if (Application.GameControl != null)
                {
                    Application.GameControl.UnblockInteraction(BlockOperations.Notification);
                }
                Application.UnPause(PauseOperations.Notification);
                Application.InputManager.UnRegisterAction(InputAction.EscapeAction, OnEscapeActionHandler, 10);
                Application.InputManager.UnRegisterAction(InputAction.BackAction, OnEscapeActionHandler, 10);

                _active = false;
            }
        }
    }
}
