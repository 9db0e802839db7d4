/*
 * Wires a GameObject's receiver components to the GameEvent, GameIntValue, GameFloatValue and
 * GameEventDictionary fields found by reflection on nearby MonoBehaviours, so those sources can
 * broadcast through one monitor. GatherEvents picks the MonoBehaviours to scan from the two
 * monitor flags, fills in any null event fields with new instances, connects each one to this
 * monitor under a name, and records the distinct event and value names. Signal, IntSignal and
 * FloatSignal then pass each call to the receiver arrays cached by ReGather or OnEnable. Those
 * arrays must be filled before any signal arrives.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Discord
{
  public class GameEventMonitor : MonoBehaviour
  {
    /// <summary>
    /// Together with m_MonitorParents, this picks which MonoBehaviours GatherEvents scans: only
    /// this GameObject when both are false, otherwise its children, its parents, or both.
    /// </summary>
    public bool m_MonitorChildren;
    public bool m_MonitorParents;

    /// <summary>
    /// Rebuilt on every gather, and EventNames returns this same list instance, so callers holding
    /// it see its contents replaced.
    /// </summary>
    List<string> m_EventNames = new List<string>();
    public List<string> EventNames
    {
      get { return m_EventNames; }
    }

    List<string> m_ValueNames = new List<string>();
    public List<string> ValueNames
    {
      get { return m_ValueNames; }
    }

    /// <summary>
    /// Set at the end of GatherEvents so that OnEnable gathers only once, while ReGather ignores it
    /// and always gathers again.
    /// </summary>
    private bool m_Gathered;
    /// <summary>
    /// These come from GetComponents, so only receivers on this GameObject get signals, even when
    /// event sources come from children or parents.
    /// </summary>
    private EventReceiverMonoBehaviour[] m_EventRecievers;
    private ValueReceiverMonoBehaviour[] m_ValueRecievers;
    private EventAndValueReceiverBehaviour[] m_GeneralReceivers;

    /// <summary>
    /// Runs in the editor whenever a serialized value changes, so toggling the monitor flags
    /// updates the connections and the name lists at once.
    /// </summary>
    private void OnValidate()
    {
      ReGather();
    }

    public void ReGather()
    {
      m_EventRecievers = GetComponents<EventReceiverMonoBehaviour>();
      m_ValueRecievers = GetComponents<ValueReceiverMonoBehaviour>();
      m_GeneralReceivers = GetComponents<EventAndValueReceiverBehaviour>();
      GatherEvents();
    }

    private void OnEnable()
    {
      // Gathering is put off until BootLoader reports that boot has started, and a later re-enable
      // does not gather again.
      if ( BootLoader.BootStarted == true && m_Gathered == false )
      {
        m_EventRecievers = GetComponents<EventReceiverMonoBehaviour>();
        m_ValueRecievers = GetComponents<ValueReceiverMonoBehaviour>();
        m_GeneralReceivers = GetComponents<EventAndValueReceiverBehaviour>();
        GatherEvents();
      }
    }

    /// <summary>
    /// Event receivers are called first, then the general receivers, each in component order.
    /// </summary>
    public void Signal(string value)
    {
      int count = m_EventRecievers.Length;
      for ( int i = 0; i < count; ++i )
      {
        m_EventRecievers[i].OnEvent(value);
      }

      count = m_GeneralReceivers.Length;
      for (int i = 0; i < count; ++i)
      {
        m_GeneralReceivers[i].OnEvent(value);
      }
    }

    /// <summary>
    /// Int and float signals go to the value receivers and the general receivers, never to the
    /// event-only receivers.
    /// </summary>
    public void IntSignal(string ev, int value)
    {
      int count = m_ValueRecievers.Length;
      for (int i = 0; i < count; ++i)
      {
        m_ValueRecievers[i].OnIntEvent(ev, value);
      }

      count = m_GeneralReceivers.Length;
      for (int i = 0; i < count; ++i)
      {
        m_GeneralReceivers[i].OnIntEvent(ev, value);
      }
    }

    public void FloatSignal(string ev, float value)
    {
      int count = m_ValueRecievers.Length;
      for (int i = 0; i < count; ++i)
      {
        m_ValueRecievers[i].OnFloatEvent(ev, value);
      }

      count = m_GeneralReceivers.Length;
      for (int i = 0; i < count; ++i)
      {
        m_GeneralReceivers[i].OnFloatEvent(ev, value);
      }
    }

    public void GatherEvents()
    {
      // The list comes from TempObjects and is cleared and handed back with Release at the end of
      // this method.
      List<MonoBehaviour> monos = TempObjects.Get<List<MonoBehaviour>>();
      if (m_MonitorChildren == true || m_MonitorParents == true)
      {
        if (m_MonitorChildren == true)
        {
          // The includeInactive argument of true also takes components on inactive objects, and
          // Unity's child and parent searches both include this GameObject itself.
          gameObject.GetComponentsInChildren<MonoBehaviour>(true, monos);
          if (m_MonitorParents == true)
          {
            List<MonoBehaviour> others = TempObjects.Get<List<MonoBehaviour>>();
            gameObject.GetComponentsInParent<MonoBehaviour>(true, others);
            int oc = others.Count;
            for (int i = 0; i < oc; ++i)
            {
              // Both lists hold this GameObject's own components, so without this check they would
              // be scanned and connected twice.
              if (monos.Contains(others[i]) == false)
              {
                monos.Add(others[i]);
              }
            }
            others.Clear();
            TempObjects.Release<List<MonoBehaviour>>(others);
          }
        }
        else
        {
          gameObject.GetComponentsInParent<MonoBehaviour>(true, monos);
        }
      }
      else
      {
        gameObject.GetComponents<MonoBehaviour>(monos);
      }

      StringIndexedSet eventNames = TempObjects.Get<StringIndexedSet>();
      StringIndexedSet valueNames = TempObjects.Get<StringIndexedSet>();

      eventNames.Clear();
      valueNames.Clear();

      int count = monos.Count;
      for (int m = 0; m < count; ++m)
      {
        MonoBehaviour mono = monos[m];
        // Public and non-public instance fields are read, so private serialized event fields are
        // wired up too.
        FieldInfo[] fields = mono.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

        // A generator is told to gather its own events before its fields are read here.
        var generator = mono as IGameEventGenerator;
        if (generator != null)
        {
          generator.ReGather();
        }

        for (int i = 0; i < fields.Length; ++i)
        {
          var field = fields[i];
          Type t = field.FieldType;
          if (t == typeof(GameEvent))
          {
            string name = field.Name;
            // Every "m_" in the field name is removed, so a field named m_OnHit connects under
            // "OnHit".
            name = name.Replace("m_", string.Empty);
            GameEvent evt = (GameEvent)field.GetValue(mono);
            // A null field gets a new instance that is written back into the component, so a
            // source can raise the event without a null check.
            if (evt == null)
            {
              evt = new GameEvent();
              field.SetValue(mono, evt);
            }

            if (evt != null)
            {
              evt.Connect(this, name);
              eventNames.AddUnique(name);
            }
          }
          else if (t == typeof(GameIntValue))
          {
            string name = field.Name;
            name = name.Replace("m_", string.Empty);
            GameIntValue evt = (GameIntValue)field.GetValue(mono);
            if (evt == null)
            {
              evt = new GameIntValue();
              field.SetValue(mono, evt);
            }

            if (evt != null)
            {
              evt.Connect(this, name);
              valueNames.AddUnique(name);
            }
          }
          else if (t == typeof(GameFloatValue))
          {
            string name = field.Name;
            name = name.Replace("m_", string.Empty);
            GameFloatValue evt = (GameFloatValue)field.GetValue(mono);
            if (evt == null)
            {
              evt = new GameFloatValue();
              field.SetValue(mono, evt);
            }

            if (evt != null)
            {
              evt.Connect(this, name);
              valueNames.AddUnique(name);
            }
          }
          else if (t == typeof(GameEventDictionary))
          {
            GameEventDictionary evts = (GameEventDictionary)field.GetValue(mono);
            if (evts == null)
            {
              evts = new GameEventDictionary();
              field.SetValue(mono, evts);
            }

            if (evts != null)
            {
              // Entries with an empty key or a null value are skipped, and each remaining key
              // becomes an event name with no "m_" removed.
              foreach (var kvp in evts.Dictionary.Data)
              {
                if (string.IsNullOrEmpty(kvp.Key) == false && kvp.Value != null)
                {
                  kvp.Value.Connect(this, kvp.Key);
                  eventNames.AddUnique(kvp.Key);
                }
              }
            }
          }
        }
      }

      // AddUnique collects the names in the temporary sets, and the public lists are refilled from
      // them only after every MonoBehaviour has been scanned.
      m_EventNames.Clear();
      m_ValueNames.Clear();
      m_EventNames.AddRange(eventNames.List);
      m_ValueNames.AddRange(valueNames.List);

      valueNames.Clear();
      TempObjects.Release<StringIndexedSet>(valueNames);

      eventNames.Clear();
      TempObjects.Release<StringIndexedSet>(eventNames);


      monos.Clear();
      TempObjects.Release<List<MonoBehaviour>>(monos);

      m_Gathered = true;
    }
  }
}
