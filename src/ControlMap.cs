/*
 * Maps gamepad buttons and keyboard keys to handler callbacks. Each ControlMapEntry binds an id to
 * an optional button and an optional key, and holds multicast delegates for pressed, down and up
 * events. ControlMap keeps entries in a list. When its HandleInput is called, it asks every entry,
 * in insertion order, to poll the shared InputManager and fire the handlers whose event was found.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;



namespace Life_After_Death_Windows_Client
{
    public class ControlMap
    {
        public class ControlMapEntry
        {
            public enum HandlerType
            {
                Pressed,
                Up,
                Down
            }
            
            /// <summary>
            /// Identifies the entry to handlers, which receive the entry itself as their first
            /// argument.
            /// </summary>
            public string Id;
            public Buttons? ButtonBinding; // Microsoft.Xna.Framework.Input
            public Keys? KeyBinding;

            public ControlMapHandlerDelegate PressedHandler;
            public ControlMapHandlerDelegate DownHandler;
            public ControlMapHandlerDelegate UpHandler;

            /// <summary>
            /// Free-form parameters for handlers; the constructor taking an action string stores it
            /// under the key "Action", the other constructor starts with an empty dictionary.
            /// </summary>
            public Dictionary<string, string> ActionParams;

            public ControlMapEntry(String id, Buttons? button, Keys? key)
            {
                init(id, button, key, new Dictionary<string, string>());
            }

            public ControlMapEntry(String id, Buttons? button, Keys? key, string action)
            {
                Dictionary<string, string> actionParams = new Dictionary<string, string>();
                actionParams.Add("Action", action);
                init(id, button, key, actionParams);
            }

            private void init(String id, Buttons? button, Keys? key, Dictionary<string, string> actionParams)
            {
                this.Id = id;
                this.ButtonBinding = button;
                this.KeyBinding = key;
                this.PressedHandler = null;
                this.UpHandler = null;
                this.DownHandler = null;

                this.ActionParams = actionParams;
            }

            /// <summary>
            /// Handlers are combined with +=, so several can share one event type and all run in
            /// the order added; adding the same delegate twice makes it run twice.
            /// </summary>
            public void AddHandler(HandlerType handlerType, ControlMapHandlerDelegate handler)
            {
                switch (handlerType)
                {
                    case HandlerType.Pressed:
                        PressedHandler += handler;
                        break;
                    case HandlerType.Down:
                        DownHandler += handler;
                        break;
                    case HandlerType.Up:
                        UpHandler += handler;
                        break;
                }
            }

            public void HandleInput(InputManager inputMgr, GameTime gameTime)
            {
                // Each flag is set if either binding reports the event, so an entry bound to both
                // a button and a key reacts to whichever is used. Because each binding is checked
                // separately, a frame where the key is up but the button is held sets both down
                // and up, and both handlers run.
                bool pressedEventFound = false;
                bool downEventFound = false;
                bool upEventFound = false;

                if (ButtonBinding.HasValue)
                {
                    if (inputMgr.IsButtonPressed(ButtonBinding.Value))
                        pressedEventFound = true;
                    if (inputMgr.IsButtonDown(ButtonBinding.Value))
                        downEventFound = true;
                    if (inputMgr.IsButtonUp(ButtonBinding.Value))
                        upEventFound = true;
                }
                if (KeyBinding.HasValue)
                {
                    if (inputMgr.IsKeyPressed(KeyBinding.Value))
                        pressedEventFound = true;
                    if (inputMgr.IsKeyDown(KeyBinding.Value))
                        downEventFound = true;
                    if (inputMgr.IsKeyUp(KeyBinding.Value))
                        upEventFound = true;
                }

                // Handlers run in the fixed order pressed, down, up within one call; an event with
                // no handlers attached is skipped.
                if (pressedEventFound && PressedHandler != null)
                {
                    PressedHandler(this, HandlerType.Pressed, gameTime);
                }
                if (downEventFound && DownHandler != null)
                {
                    DownHandler(this, HandlerType.Down, gameTime);
                }
                if (upEventFound && UpHandler != null)
                {
                    UpHandler(this, HandlerType.Up, gameTime);
                }                        
            }
        }

        public delegate void ControlMapHandlerDelegate(ControlMapEntry entry, ControlMapEntry.HandlerType eventType, GameTime gameTime);
        private List<ControlMapEntry> mControls;

        public ControlMap()
        {
            this.mControls = new List<ControlMapEntry>();

        }

        /// <summary>
        /// No duplicate check: an entry added twice is polled twice per frame.
        /// </summary>
        public void AddBinding(ControlMapEntry binding)
        {
            this.mControls.Add(binding);
        }

        public void RemoveBinding(ControlMapEntry binding)
        {
            // Matches by reference. Returning right after Remove keeps the foreach from advancing
            // over the modified list, which would throw; only the first match is removed.
            foreach (ControlMapEntry entry in mControls)
            {
                if (entry == binding)
                {
                    mControls.Remove(entry);
                    return;
                }
            }
        }

        public void HandleInput(InputManager inputManager, GameTime gameTime)
        {
            // Handlers called from here must not add or remove bindings, since changing the list
            // during this foreach throws InvalidOperationException.
            foreach (ControlMapEntry entry in mControls)
            {
                entry.HandleInput(inputManager, gameTime);
            }
        }
    }
}
