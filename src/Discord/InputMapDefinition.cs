// Project type: an asset listing named input views and their channels, from which an InputMap builds its views.
using System;
using System.Collections.Generic;
using UnityEngine;
using Discord.DInput;

namespace Discord
{
    public class InputMapDefinition : ScriptableObject
    {
        /// <summary>
        /// One named view. Its kind follows the X channel's type: Button, Value, Axis, or Axis2D
        /// (which reads X and Y).
        /// </summary>
        [Serializable]
        public class ViewDefinition
        {
            public string m_Name;
            public InputChannel m_ChannelX = new InputChannel();
            public InputChannel m_ChannelY = new InputChannel();
        }

        public List<ViewDefinition> m_Views = new List<ViewDefinition>();

        /// <summary>
        /// Adds one new view per definition to the map; the views share this asset's channels.
        /// </summary>
        public void Generate(InputMap map)
        {
            for (int i = 0; i < m_Views.Count; ++i)
            {
                ViewDefinition definition = m_Views[i];
                InputView view;
                switch (definition.m_ChannelX.m_ChannelType)
                {
                    case ChannelType.Button: view = new InputButton(); break;
                    case ChannelType.Value: view = new InputValue(); break;
                    case ChannelType.Axis: view = new InputAxis(); break;
                    default: view = new InputAxis2D(); break;
                }
                view.m_Name = definition.m_Name;
                view.m_ChannelX = definition.m_ChannelX;
                view.m_ChannelY = definition.m_ChannelY;
                view.m_Definition = this;
                map.AddInputView(view);
            }
        }
    }
}
