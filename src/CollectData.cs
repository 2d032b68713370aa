/*
 * Holds one collection goal, with its JSON-stored settings plus runtime-only display and progress
 * fields that serialization skips.
 */
using Newtonsoft.Json;

public class CollectData {
    public TBlockColor BlockColor;
    public int CollectCount;
    public int CollectIndex;
    public int Power;
    public int CharacterId;

    [JsonIgnore]
    public CollectState State;

    [JsonIgnore]
    public float CreateTime;

    [JsonIgnore]
    public int UICount;

    [JsonIgnore]
    public int LastCollectStep;

    [JsonIgnore]
    public int DisplayIndex;

    public CollectData() {
    }
}
