/*
 * A grid coordinate that can be packed into one int as y times 10 plus x, which only round-trips
 * when x is 0 to 9. UnAvailablePos marks "no position" with x set to -99999.
 */
using UnityEngine;
using Newtonsoft.Json;

public struct Position
{
    public int x;
    public int y;

    public void Set(int xPos , int yPos)
    {
        x = xPos;
        y = yPos;
    }

    public int ToInt()
    {
        // For example, (3,4) packs to 43, and FromInt(43) or CreatePosition(43) gives x 3 and y 4
        // back.
        return y * 10 + x;
    }

    public void FromInt(int val)
    {
        x = val % 10;
        y = val / 10;
    }

    public static int ToInt(int xPos,int yPos)
    {
        return yPos * 10 + xPos;
    }

    public static Position CreatePosition(int val)
    {
        return new Position(val % 10, val / 10);
    }

    public static Position CreatePosition(int x ,int y)
    {
        return new Position(x,y);
    }

    [JsonIgnoreAttribute]
    public static  Position UnAvailablePos = new Position(-99999, -99999);

    public Position(int xPos ,int yPos) 
    {
        x = xPos;
        y = yPos;
    }

    public bool Equals(Position p)
    {
        if (x == p.x && y == p.y)
        {
            return  true;
        }
        return false;
    }

    public bool IsAvailable()
    {
        // Only x is tested, which matches MakeItUnAvailable changing only x.
        return x > -99999;
    }

    public void MakeItUnAvailable() {
        x = -99999;
    }

    public static int GetSqrtDistance(Position p1, Position p2)
    {
        // Returns the squared distance without a square root: (0,0) to (3,4) gives 25.
        return (p1.x - p2.x) * (p1.x - p2.x) + (p1.y - p2.y) * (p1.y - p2.y);
    }
}
