using System;
using GameServer;

/// <summary>
/// A player's comment on a stage or in a challenge room. The game also builds placeholder
/// comments itself (no comment yet) with only Comment and DisplayName.
/// </summary>
public class CloudCommentData
{
    public CloudCommentData()
    {
        Id = string.Empty;
        UserId = string.Empty;
        DisplayName = string.Empty;
        HeadUrl = string.Empty;
        Comment = string.Empty;
    }

    public string Id { get; private set; }
    public string UserId { get; private set; }
    public string DisplayName { get; set; }
    public string HeadUrl { get; private set; }
    public string Comment { get; set; }
    /// <summary>Likes the comment got.</summary>
    public int Sentiment { get; private set; }
    /// <summary>The writer's challenge score (challenge comments).</summary>
    public int Score { get; private set; }
    public DateTime CreateTime { get; private set; }

    public static CloudCommentData From(ServerComment comment)
    {
        return new CloudCommentData
        {
            Id = comment.Id,
            UserId = comment.UserId,
            DisplayName = comment.DisplayName,
            HeadUrl = comment.HeadUrl,
            Comment = comment.Text,
            Sentiment = comment.Sentiment,
            Score = comment.Score,
            CreateTime = comment.CreateTime,
        };
    }
}
