/*
 * Maps named game events to Animator parameter changes. OnEvent looks up the event's set of
 * generators, and each one writes its parameter through an AnimationParameterSetter. The setter is
 * fetched or added on this object the first time it is needed. GetEventGenInfo flattens the
 * handler table into one info record per generator, and SetEventGenFromInfo rebuilds the table
 * from such records. This lets the handlers be edited as a flat list and written back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Discord
{
	[Serializable]
	public class AnimationEventGenInfo
	{
		public string m_Parameter = string.Empty;
		/// <summary>
		/// How the value is used depends on m_Type. It is ignored for Trigger, tested against zero
		/// for Bool, truncated for Int and used as-is for Float.
		/// </summary>
		public float m_Value = 1;
		public string m_GameEvent = string.Empty;
		public AnimatorControllerParameterType m_Type = AnimatorControllerParameterType.Trigger;
	}

    [Serializable]
    public class AnimationEventGen
    {
		public string m_Parameter;
		public float m_Value;
		public AnimatorControllerParameterType m_Type;

        public void Trigger(AnimationParameterSetter setter)
        {
            switch (m_Type)
            {
                case AnimatorControllerParameterType.Trigger:
                    setter.SetTrigger(m_Parameter);
                    break;

                case AnimatorControllerParameterType.Bool:
                    // Any nonzero value, 0.5 included, sets the bool to true.
                    setter.SetParameter(m_Parameter, m_Value != 0);
                    break;

                case AnimatorControllerParameterType.Int:
                    // The cast truncates toward zero: 2.7 becomes 2 and -2.7 becomes -2.
                    setter.SetParameter(m_Parameter, (int)m_Value);
                    break;

                case AnimatorControllerParameterType.Float:
                    setter.SetParameter(m_Parameter, m_Value);
                    break;
            }
        }
    }
	
    [Serializable]
    public class AnimationEventGenSet
    {
        public List<AnimationEventGen> m_Gens = new List<AnimationEventGen>();

        public void Trigger(AnimationParameterSetter setter)
        {
            int s = m_Gens.Count;
            for (int i = 0; i < s; ++i)
            {
                m_Gens[i].Trigger(setter);
            }
        }
    }
    
    [Serializable]
    public class AnimationEventGenDictionary : ValueDictionary<AnimationEventGenSet>
    {
    }

    public class AnimationEventGenerator : EventReceiverMonoBehaviour
    {
        private AnimationParameterSetter m_ParamSetter;
        /// <summary>
        /// Created lazily, so a game object that never receives a handled event gets no setter
        /// component added.
        /// </summary>
        private AnimationParameterSetter Setter
        {
            get
            {
                if (m_ParamSetter == null)
                {
                    m_ParamSetter = ExtendedMonoBehaviour.CheckForOrAddComponent<AnimationParameterSetter>(gameObject, true);
                }
                return m_ParamSetter;
            }
        }

        public AnimationEventGenDictionary m_Handlers = new AnimationEventGenDictionary();

		public override void OnEvent(string value)
		{
            // A null result means the event has no handlers, and nothing is set.
            AnimationEventGenSet genSet = m_Handlers[value];
            if (genSet != null)
                genSet.Trigger(Setter);
		}

		private void AddEventGen(AnimationEventGenInfo info)
		{
			// Records with no parameter or no game event are dropped without an error.
			if (string.IsNullOrEmpty(info.m_Parameter))
				return;
			
			if (string.IsNullOrEmpty(info.m_GameEvent))
				return;

            // Several records naming the same game event are appended to one shared set. When the
            // event fires, their generators run in the order they were added.
            AnimationEventGenSet genSet = m_Handlers[info.m_GameEvent];
            if (genSet == null)
            {
                genSet = new AnimationEventGenSet();
                m_Handlers[info.m_GameEvent] = genSet;
            }
			AnimationEventGen gen = new AnimationEventGen();
			gen.m_Parameter = info.m_Parameter;
			gen.m_Type = info.m_Type;
			gen.m_Value = info.m_Value;
            genSet.m_Gens.Add(gen);
		}

        
		public void GetEventGenInfo(IList<AnimationEventGenInfo> target)
        {
			// The target is emptied first, so it holds only the current handlers afterwards.
			target.Clear();
			
			foreach (var kvp in m_Handlers.Data)
			{
                foreach(var gen in kvp.Value.m_Gens)
				{
					AnimationEventGenInfo info = new AnimationEventGenInfo();
					info.m_Parameter = gen.m_Parameter;
					info.m_Type = gen.m_Type;
					info.m_Value = gen.m_Value;
					info.m_GameEvent = kvp.Key;
					target.Add(info);
				}
            }
        }

        public void SetEventGenFromInfo(IList<AnimationEventGenInfo> source)
        {
			// The existing handlers are replaced, not merged. Feeding the output of
			// GetEventGenInfo back in gives an equivalent table.
			m_Handlers.Clear();
			foreach (var info in source)
			{
				AddEventGen(info);
			}
        }
         
    }
}
