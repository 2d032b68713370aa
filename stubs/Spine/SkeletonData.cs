// Stands in for Spine (spine-csharp): Animation, Event, EventData and the skeleton data they come from.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Spine
{
    /// <summary>
    /// The animations of one skeleton. An animation lasts DefaultDuration seconds, or until its last
    /// keyed event if that comes later. Keyed events are read from the TextAsset
    /// Resources/Spine/(object name), in the shape of Spine's JSON export: a top-level "events" map
    /// of event names to their defaults ("int") and, under "animations", each animation's "events"
    /// timeline of { "time", "name", "int" } keys. Animations the file does not list have no events.
    /// A top-level "start" { "animation", "loop" } names the animation the object's component is set
    /// to play from the start (a prefab setting in the editor).
    /// </summary>
    internal class SkeletonData
    {
        public const float DefaultDuration = 1f;

        private readonly Dictionary<string, Animation> m_animations = new Dictionary<string, Animation>();
        private readonly Dictionary<string, EventData> m_events = new Dictionary<string, EventData>();

        public static SkeletonData Load(string skeletonName)
        {
            SkeletonData data = new SkeletonData();
            TextAsset asset = Resources.Load("Spine/" + skeletonName.Replace("(Clone)", string.Empty).Trim()) as TextAsset;
            if (asset != null)
            {
                data.Read(asset.text);
            }
            return data;
        }

        public string StartAnimation { get; private set; }

        public bool StartLoop { get; private set; }

        public Animation FindAnimation(string animationName)
        {
            Animation animation;
            if (!m_animations.TryGetValue(animationName, out animation))
            {
                animation = new Animation(animationName, DefaultDuration, new List<Event>());
                m_animations[animationName] = animation;
            }
            return animation;
        }

        private void Read(string json)
        {
            using (JsonDocument document = JsonDocument.Parse(json))
            {
                JsonElement root = document.RootElement;
                JsonElement section;
                if (root.TryGetProperty("events", out section))
                {
                    foreach (JsonProperty eventData in section.EnumerateObject())
                    {
                        m_events[eventData.Name] = new EventData(eventData.Name, ReadInt(eventData.Value, 0));
                    }
                }
                if (root.TryGetProperty("animations", out section))
                {
                    foreach (JsonProperty animation in section.EnumerateObject())
                    {
                        ReadAnimation(animation.Name, animation.Value);
                    }
                }
                if (root.TryGetProperty("start", out section))
                {
                    StartAnimation = section.GetProperty("animation").GetString();
                    JsonElement loop;
                    StartLoop = section.TryGetProperty("loop", out loop) && loop.GetBoolean();
                }
            }
        }

        private void ReadAnimation(string animationName, JsonElement json)
        {
            List<Event> events = new List<Event>();
            float duration = DefaultDuration;
            JsonElement timeline;
            if (json.TryGetProperty("events", out timeline))
            {
                foreach (JsonElement key in timeline.EnumerateArray())
                {
                    string eventName = key.GetProperty("name").GetString();
                    EventData data;
                    if (!m_events.TryGetValue(eventName, out data))
                    {
                        data = new EventData(eventName, 0);
                        m_events[eventName] = data;
                    }
                    JsonElement time;
                    float keyTime = key.TryGetProperty("time", out time) ? time.GetSingle() : 0f;
                    events.Add(new Event(data, ReadInt(key, data.Int), keyTime));
                    duration = Math.Max(duration, keyTime);
                }
            }
            events.Sort((a, b) => a.Time.CompareTo(b.Time));
            m_animations[animationName] = new Animation(animationName, duration, events);
        }

        private static int ReadInt(JsonElement json, int defaultValue)
        {
            JsonElement value;
            return json.TryGetProperty("int", out value) ? value.GetInt32() : defaultValue;
        }
    }

    /// <summary>A named animation of a skeleton: how long one pass lasts and the events keyed in it.</summary>
    public class Animation
    {
        internal Animation(string name, float duration, List<Event> events)
        {
            this.name = name;
            Duration = duration;
            Events = events;
        }

        public string name { get; private set; }

        internal float Duration { get; private set; }

        internal List<Event> Events { get; private set; }
    }

    /// <summary>The setup data of an event: its name and default int.</summary>
    public class EventData
    {
        internal EventData(string name, int intValue)
        {
            Name = name;
            Int = intValue;
        }

        public string Name { get; private set; }

        public string name
        {
            get { return Name; }
        }

        internal int Int { get; private set; }
    }

    /// <summary>An event keyed at a time in an animation, raised by AnimationState when play passes it.</summary>
    public class Event
    {
        internal Event(EventData data, int intValue, float time)
        {
            Data = data;
            Int = intValue;
            Time = time;
        }

        public EventData Data { get; private set; }

        public int Int { get; private set; }

        internal float Time { get; private set; }
    }
}
