/*
 * A static publish/subscribe hub maps each GameEvent to a multicast delegate. Listeners are added
 * or removed per event, and Invoke calls them synchronously in subscription order with the given
 * data. Delegates are immutable, so each change writes the new combined delegate back into the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameEventManager
{
    static readonly Dictionary<GameEvent, Action<GameEventData>> eventsDict;

    static GameEventManager(){
        if (eventsDict == null)
        {
            eventsDict = new Dictionary<GameEvent, Action<GameEventData>>();
        }
    }
    

    // 注册监听
    public static void AddListener(GameEvent _eventName, Action<GameEventData> _listener)
    {
        if (eventsDict.TryGetValue(_eventName, out Action<GameEventData> thisEvent))
        {
            //添加新事件
            thisEvent += _listener;
            //更新Dictionary
            eventsDict[_eventName] = thisEvent;
        }
        else
        {
            // On a missing key TryGetValue leaves thisEvent null, and combining null with the
            // listener yields just that listener.
            thisEvent += _listener;
            eventsDict.Add(_eventName, thisEvent);
        }
    }

    // 移除监听
    public static void RemoveListener(GameEvent _eventName, Action<GameEventData> _listener)
    {
        if (eventsDict.TryGetValue(_eventName, out Action<GameEventData> thisEvent))
        {
            // Removing a listener that was never added leaves the delegate unchanged. Removing the
            // last one stores null, which Invoke tolerates through the null-conditional call.
            thisEvent -= _listener;
            //更新Dictionary
            eventsDict[_eventName] = thisEvent;
        }
    }



    // 触发事件
    public static void Invoke(GameEvent _eventName)
    {
        // Handlers receive null data here, so they must check it before reading arguments.
        Invoke(_eventName, null);
    }

    public static void Invoke(GameEvent _eventName, GameEventData data)
    {
        if (eventsDict.TryGetValue(_eventName, out Action<GameEventData> thisEvent))
        {
            thisEvent?.Invoke(data);
        }
    }
}
