using System.Collections.Generic;
using System.Linq;
using GameServer;

/// <summary>
/// A challenge room: players in one room are ranked against each other each day. Area is the
/// room's star class (0 to 2); a State of 0 closes it to joining.
/// </summary>
public class CloudRoom
{
    public int RoomId { get; private set; }
    public int Area { get; private set; }
    public int State { get; private set; }
    public int EmptyPosition { get; private set; }
    /// <summary>The room's three best players today; empty names fill the places nobody holds.</summary>
    public List<CloudChallenge> Top3 { get; private set; }

    /// <summary>Builds the room from the server's record; today is the day key the challenge uses.</summary>
    public static CloudRoom From(ServerRoom room, string today)
    {
        List<CloudChallenge> top = Server.GetRoomMembers(room.RoomId)
            .Where(u => u.ChallengeDay == today && u.ChallengeLevel > -1)
            .OrderByDescending(u => u.ChallengeScore)
            .Take(3)
            .Select(CloudChallenge.From)
            .ToList();
        while (top.Count < 3)
        {
            top.Add(new CloudChallenge());
        }
        return new CloudRoom
        {
            RoomId = room.RoomId,
            Area = room.Area,
            State = room.State,
            EmptyPosition = room.Capacity - room.Members.Count,
            Top3 = top,
        };
    }
}
