/*
 * Builds the scene objects that draw a stage's portals and transporter belts on the game grid,
 * using the playing stage's PortalToMap, TransporterFromMap and TransporterToMap. The constructor
 * finds template objects under the GameArea's GridPool, InitLogic scales them to the block size
 * and calls Clear, and GeneratePortalGameObject then clones them cell by cell. For each belt cell
 * it picks a straight or corner piece and any edge pieces from the positions of the previous and
 * next cells. Belt sprites are stored on the GridSprites cells and their FramedSprite components
 * are collected so SetFramedLoop can switch looping for all of them at once, while edge pieces are
 * kept in a list that Clear destroys. Cells are placed at the negated GetYPos, and belt rotations
 * of 0, -90, -180 and -270 degrees point toward the +x, +y, -x and -y neighbour.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameTransporter
{
	/// <summary>
	/// Cached singleton, used only for the GetXPos and GetYPos cell-to-position conversions.
	/// </summary>
	private GameLogic m_gameLogic;
	
	/// <summary>
	/// Per-cell sprites indexed [x, y]; portal effects and belt sprites are attached to these
	/// cells, so the array must cover every coordinate the stage maps use.
	/// </summary>
	private GridSprites[,] m_gridBackImage;
    /// <summary>
    /// Only this object's parent is used, as the parent of the portal effects.
    /// </summary>
    private GameObject m_gridInstance;
    /// <summary>
    /// Scene templates that are cloned, never shown directly: Ani1 for straight belt pieces and
    /// Ani2 for corners.
    /// </summary>
    private GameObject m_TransPorterAni1;
    private GameObject m_TransPorterAni2;
    /// <summary>
    /// Scene templates for the edge pieces that are cloned onto cells where a belt link is missing
    /// on one side.
    /// </summary>
    private GameObject m_transporterBottom;
    private GameObject m_transporterTop;
    private GameObject m_transporterLeft;
    private GameObject m_transporterRight;
	/// <summary>
	/// FramedSprite of every belt sprite created; Clear empties this list but does not destroy the
	/// sprites themselves.
	/// </summary>
	private List<FramedSprite> m_transporterFramed=new List<FramedSprite>();
	/// <summary>
	/// Edge-piece clones owned by this class; Clear destroys each of them.
	/// </summary>
	private List<GameObject> m_transporterSides = new List<GameObject>();

    /// <summary>
    /// Needs GameArea to have a GridPool child holding all six named templates; FindChild returns
    /// null for a missing name, so the following .gameObject access would throw.
    /// </summary>
    public GameTransporter(GridSprites[,] gridBackImage, GameObject gridInstance)
    {
        m_gameLogic = GameLogic.Singleton;
        m_gridInstance = gridInstance;
        m_gridBackImage = gridBackImage;

		Transform GridPool = GameState.Instance.GameArea.transform.FindChild("GridPool");
		m_TransPorterAni1 = GridPool.FindChild("TransporterAnim1").gameObject;
        m_TransPorterAni2 = GridPool.FindChild("TransporterAnim2").gameObject;  
		// Hidden until GeneratePortalGameObject finds a stage that has portals or transporters.
		m_TransPorterAni1.gameObject.SetActive(false);
		m_TransPorterAni2.gameObject.SetActive(false);
		
		m_transporterBottom = GridPool.FindChild("TransporterBottom").gameObject;
        m_transporterTop = GridPool.FindChild("TransporterTop").gameObject;
        m_transporterLeft = GridPool.FindChild("TransporterLeft").gameObject;
        m_transporterRight = GridPool.FindChild("TransporterRight").gameObject;
	}
	
    /// <summary>
    /// Must run after the block scale is known and before GeneratePortalGameObject, since clones
    /// copy the template scale; it also calls Clear to drop the edge pieces of the previous stage.
    /// </summary>
    public void InitLogic()
    {
		m_TransPorterAni1.transform.localScale = new Vector3(GameLogic.BlockScaleX, GameLogic.BlockScaleY, 1f);
        m_TransPorterAni2.transform.localScale = new Vector3(GameLogic.BlockScaleX, GameLogic.BlockScaleY, 1f);

		m_transporterBottom.transform.localScale = new Vector3(GameLogic.BlockScaleX, GameLogic.BlockScaleY, 1f);
        m_transporterTop.transform.localScale = new Vector3(GameLogic.BlockScaleX, GameLogic.BlockScaleY, 1f);
        m_transporterLeft.transform.localScale = new Vector3(GameLogic.BlockScaleX, GameLogic.BlockScaleY, 1f);  
        m_transporterRight.transform.localScale = new Vector3(GameLogic.BlockScaleX, GameLogic.BlockScaleY, 1f);
		
		Clear();
    }
	
    /// <summary>
    /// Edge pieces are destroyed here, but belt sprites and portal effects live on the GridSprites
    /// cells and are not touched.
    /// </summary>
    public void Clear()
    {
		m_transporterFramed.Clear();
        for (int i = 0; i < m_transporterSides.Count; i++)
        {
            Object.DestroyObject(m_transporterSides[i]);
        }
        m_transporterSides.Clear();
    }

	/// <summary>
	/// Applies the flag to every belt sprite created since the last Clear; with none created it
	/// does nothing.
	/// </summary>
	public void SetFramedLoop(bool b)
	{
		for(int i=0;i<m_transporterFramed.Count;i++)
		{
			m_transporterFramed[i].bLoop=b;
		}
	}
	
    /// <summary>
    /// Returns true only when at least one TransporterFromMap entry with flag above 1 got a belt
    /// piece; a stage with only portals creates effects but still returns false.
    /// </summary>
    public bool GeneratePortalGameObject()
    {
        bool bhasTransporter = false;

        StageData currStageData = GameLogic.Singleton.PlayingStageData;

        // Nothing is built, and false is returned, when both PortalToMap and TransporterToMap are
        // empty.
        if (currStageData.PortalToMap.Count > 0 || currStageData.TransporterToMap.Count > 0)
        {
            Object portalStart = Resources.Load("Effects/PortalStart");
            Object portalEnd = Resources.Load("Effects/PortalEnd");

            // Templates are activated before cloning because Instantiate copies the active state,
            // so the clones come out visible.
            m_TransPorterAni1.gameObject.SetActive(true);
            m_TransPorterAni2.gameObject.SetActive(true);

            foreach (KeyValuePair<int, Portal> item in currStageData.PortalToMap)
            {
                // Only portals with flag 1 get the start and end effects.
                if (item.Value.flag == 1)
                {
                    GridSprites gridSprites;

                    gridSprites = m_gridBackImage[item.Value.from.x, item.Value.from.y];
                    if (gridSprites != null)
                    {
                        gridSprites.portal = Object.Instantiate(portalStart) as GameObject;
                        gridSprites.portal.transform.parent = m_gridInstance.transform.parent;
                        // The start effect sits 50 units below the cell position in local y; a
                        // null cell skips this end of the portal.
                        gridSprites.portal.transform.localPosition = new Vector3(m_gameLogic.GetXPos(item.Value.from.x), -m_gameLogic.GetYPos(item.Value.from.x, item.Value.from.y) - 50f, 0);
                        gridSprites.portal.transform.localScale = new Vector3(1, 1, 1);
                    }

                    gridSprites = m_gridBackImage[item.Value.to.x, item.Value.to.y];
                    if (gridSprites != null)
                    {
                        gridSprites.portal2 = Object.Instantiate(portalEnd) as GameObject;
                        gridSprites.portal2.transform.parent = m_gridInstance.transform.parent;
                        // The end effect sits 70 units above the cell position.
                        gridSprites.portal2.transform.localPosition = new Vector3(m_gameLogic.GetXPos(item.Value.to.x), -m_gameLogic.GetYPos(item.Value.to.x, item.Value.to.y) + 70f, 0);
                        gridSprites.portal2.transform.localScale = new Vector3(1, 1, 1);
                    }
                }
            }

            // For each belt entry, from is this cell and to is the next cell; the TransporterToMap
            // entry keyed by this cell is the link arriving here, so its from is the previous
            // cell.
            foreach (KeyValuePair<int, Portal> item in currStageData.TransporterFromMap)
            {
                if (item.Value.flag > 1)
                {
                    Position from = item.Value.from;
                    Position to = item.Value.to;

                    Portal nextPortal;
                    // With no incoming link this break ends the whole loop, so later entries get
                    // no pieces in this pass.
                    if (!currStageData.TransporterToMap.TryGetValue(from.ToInt(), out nextPortal))
                    {
                        break;
                    }

                    Position tmp = nextPortal.from;

                    // A corner is chosen when the previous and next cells differ in both x and y,
                    // e.g. previous (2,3), current (2,2), next (3,2); otherwise a straight piece
                    // is drawn.
                    if (tmp.x != to.x && tmp.y != to.y)
                    {
                        GeneratePortalCorner(from, tmp, to);
                    }
                    else
                    {
                        GeneratePortalLine(from, tmp, to);
                    }

                    // Edge pieces mark a side where one neighbour is orthogonally adjacent but the
                    // other link is not, as at a jump. E.g. current (4,4), next (4,5) and previous
                    // (1,1) give IsNearByBottom true and IsNearBy false, so a top piece with
                    // reversed arrow goes on (4,4); the piece sits opposite the adjacent
                    // neighbour.
                    if (IsNearByBottom(from, to) && !IsNearBy(from, tmp))
                    {
                        GeneratePortalSideTop(from, true);
                    }
                    if (IsNearByBottom(from, tmp) && !IsNearBy(from, to))
                    {
                        GeneratePortalSideTop(from, false);
                    }

                    if (IsNearByTop(from, to) && !IsNearBy(from, tmp))
                    {
                        GeneratePortalSideBottom(from, true);
                    }
                    if (IsNearByTop(from, tmp) && !IsNearBy(from, to))
                    {
                        GeneratePortalSideBottom(from, false);
                    }

                    // For the left and right pairs the arrow is reversed when the adjacent
                    // neighbour is the previous cell, the opposite of the top and bottom pairs.
                    if (IsNearByRight(from, to) && !IsNearBy(from, tmp))
                    {
                        GeneratePortalSideLeft(from, false);
                    }
                    if (IsNearByRight(from, tmp) && !IsNearBy(from, to))
                    {
                        GeneratePortalSideLeft(from, true);
                    }

                    if (IsNearByLeft(from, to) && !IsNearBy(from, tmp))
                    {
                        GeneratePortalSideRight(from, false);
                    }
                    if (IsNearByLeft(from, tmp) && !IsNearBy(from, to))
                    {
                        GeneratePortalSideRight(from, true);
                    }

                    // Set for each entry that reaches this point, even if no edge piece was
                    // needed.
                    bhasTransporter = true;
                }
            }           
            
            // Walks each chain once and marks its entries bProcessed. First it follows to-links
            // without marking until it comes back to the start key or meets a jump, which moves
            // key to the jump's target. Then it marks entries until a link returns to key.
            foreach (KeyValuePair<int, Portal> item in currStageData.TransporterFromMap)
            {
                if (item.Value.flag > 1)
                {
                    int key = item.Key;
                    int iter = item.Key;
                    bool firstLoop = false;
                    float delay = 0;

                    while (true)
                    {
                        Portal endPortal;
                        // A broken chain logs the cell that has no outgoing entry and ends only
                        // this walk.
                        if (!currStageData.TransporterFromMap.TryGetValue(iter, out endPortal))
                        {
                            Position p = Position.CreatePosition(iter);
                            Debug.LogError("The PortalAuto breaks at " + p.x + "," + p.y);
                            break;
                        }
                        
                        // An entry already marked means an earlier walk covered this chain, so the
                        // walk stops at once.
                        if (endPortal.bProcessed)
                        {
                            break;
                        }

                        if (!firstLoop)
                        {
                            // Reaching the start key means the whole loop has been seen; marking
                            // starts on the next step from the start cell again.
                            if (endPortal.to.ToInt() == key)
                            {
                                firstLoop = true;
                            }

                            // A link is a jump when x or y changes by more than 1; a diagonal step
                            // of (1,1) does not count.
                            if (Mathf.Abs(endPortal.from.x - endPortal.to.x) > 1 || Mathf.Abs(endPortal.from.y - endPortal.to.y) > 1)
                            {
                                key = endPortal.to.ToInt();
                                firstLoop = true;
                            }
                        }
                        else
                        {
                            // Example, loop A→B→C→A with no jumps: the first phase passes A and B
                            // and sets firstLoop at C→A. The marking phase then marks A, B and C
                            // and breaks at C, whose to equals key; later walks starting at B or C
                            // stop at once.
                            endPortal.bProcessed = true;

                            if (endPortal.to.ToInt() == key)
                            {
                                firstLoop = true;
                                break;
                            }

                            // Grows by 0.6 for each marked entry except the one that closes the
                            // loop, so the three-cell loop ends with 1.2.
                            delay += 0.6f;
                        }

                        // Steps to the next cell in the chain; a jump is followed like any other
                        // link.
                        iter = endPortal.to.ToInt();
                    }
                }
            }
        }

        return bhasTransporter;
    }

    /// <summary>
    /// True only for orthogonal neighbours one cell apart; the same cell or a diagonal such as
    /// (3,3) and (4,4) gives false.
    /// </summary>
    bool IsNearBy(Position pos1, Position pos2)
    {
        if (pos1.x == pos2.x && Mathf.Abs(pos1.y - pos2.y) == 1)
        {
            return true;
        }
        if (pos1.y == pos2.y && Mathf.Abs(pos1.x - pos2.x) == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the second cell is one step toward -x in the same row, e.g. cur (5,2) and left
    /// (4,2).
    /// </summary>
    bool IsNearByLeft(Position cur, Position left)
    {
        if (cur.y == left.y && cur.x == left.x + 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the second cell is one step toward +x in the same row.
    /// </summary>
    bool IsNearByRight(Position cur, Position right)
    {
        if (cur.y == right.y && cur.x == right.x - 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the second cell is one step toward -y in the same column.
    /// </summary>
    bool IsNearByTop(Position cur, Position top)
    {
        if (cur.x == top.x && cur.y == top.y + 1)
        {
            return true;
        }
        return false;
    }

        /// <summary>
        /// True when the second cell is one step toward +y in the same column.
        /// </summary>
        bool IsNearByBottom(Position cur, Position bottom)
    {
        if (cur.x == bottom.x && cur.y == bottom.y - 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Clones the left template at the cell position, with the template's parent and scale; the
    /// reversed arrow is its Arrow child turned to 270 degrees.
    /// </summary>
    void GeneratePortalSideLeft(Position pos, bool reverseArrow)
    {
        GameObject go = GameObject.Instantiate(m_transporterLeft) as GameObject;

        go.name = "TransporterSideLeft_" + pos.x + "_" + pos.y;
        go.transform.parent = m_transporterLeft.transform.parent;
        go.transform.localScale = m_transporterLeft.transform.localScale;
        go.transform.localPosition = new Vector3(m_gameLogic.GetXPos(pos.x), -m_gameLogic.GetYPos(pos.x, pos.y), 0);

        // Tracked so Clear can destroy it; the template itself is never moved.
        m_transporterSides.Add(go);
        go.gameObject.SetActive(true);

        // reverse arrow
        if (reverseArrow)
        {
            Transform tf = go.transform.FindChild("Arrow");
            tf.localRotation = Quaternion.Euler(0, 0, 270);
        }
    }

    /// <summary>
    /// Same steps as the left piece using the right template; a reversed arrow is turned to -270
    /// degrees.
    /// </summary>
    void GeneratePortalSideRight(Position pos, bool reverseArrow)
    {
        GameObject go = GameObject.Instantiate(m_transporterRight) as GameObject;

        go.name = "TransporterSideRight_" + pos.x + "_" + pos.y;
        go.transform.parent = m_transporterRight.transform.parent;
        go.transform.localScale = m_transporterRight.transform.localScale;
        go.transform.localPosition = new Vector3(m_gameLogic.GetXPos(pos.x), -m_gameLogic.GetYPos(pos.x, pos.y), 0);

        m_transporterSides.Add(go);
        go.gameObject.SetActive(true);

        // reverse arrow
        if (reverseArrow)
        {
            Transform tf = go.transform.FindChild("Arrow");
            tf.localRotation = Quaternion.Euler(0, 0, -270);
        }
    }

    /// <summary>
    /// Same steps using the top template; a reversed arrow is turned 180 degrees.
    /// </summary>
    void GeneratePortalSideTop(Position pos, bool reverseArrow)
    {
        GameObject go = GameObject.Instantiate(m_transporterTop) as GameObject;

        go.name = "TransporterSideTop_" + pos.x + "_" + pos.y;
        go.transform.parent = m_transporterTop.transform.parent;
        go.transform.localScale = m_transporterTop.transform.localScale;
        go.transform.localPosition = new Vector3(m_gameLogic.GetXPos(pos.x), -m_gameLogic.GetYPos(pos.x, pos.y), 0);

        m_transporterSides.Add(go);
        go.gameObject.SetActive(true);

        // reverse arrow
        if (reverseArrow)
        {
            Transform tf = go.transform.FindChild("Arrow");
            tf.localRotation = Quaternion.Euler(0, 0, 180);
        }
    }

    /// <summary>
    /// Same steps using the bottom template; a reversed arrow is also turned 180 degrees.
    /// </summary>
    void GeneratePortalSideBottom(Position pos, bool reverseArrow)
    {
        GameObject go = GameObject.Instantiate(m_transporterBottom) as GameObject;

        go.name = "TransporterSideBottom_" + pos.x + "_" + pos.y;
        go.transform.parent = m_transporterBottom.transform.parent;
        go.transform.localScale = m_transporterBottom.transform.localScale;
        go.transform.localPosition = new Vector3(m_gameLogic.GetXPos(pos.x), -m_gameLogic.GetYPos(pos.x, pos.y), 0);

        m_transporterSides.Add(go);
        go.gameObject.SetActive(true);

        // reverse arrow
        if (reverseArrow)
        {
            Transform tf = go.transform.FindChild("Arrow");
            tf.localRotation = Quaternion.Euler(0, 0, 180);
        }
    }

    /// <summary>
    /// currPos is the belt cell, fromPos the previous cell and toPos the next; the cell's
    /// GridSprites entry is dereferenced directly, so it must exist.
    /// </summary>
    void GeneratePortalCorner(Position currPos, Position fromPos, Position toPos)
    {
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter = GameObject.Instantiate(m_TransPorterAni2.gameObject).GetComponent<UISprite>();
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter.name = "Transporter2_" + currPos.x + "_" + currPos.y;
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.parent = m_TransPorterAni2.transform.parent;
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localScale = m_TransPorterAni2.transform.localScale;
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localPosition = new Vector3(m_gameLogic.GetXPos(currPos.x), -m_gameLogic.GetYPos(currPos.x, currPos.y), 0);
		m_gridBackImage[currPos.x, currPos.y].layerTranspoter.depth=2;
		FramedSprite frs=m_gridBackImage[currPos.x, currPos.y].layerTranspoter.GetComponent<FramedSprite>();
		frs.prefix="Transportation2_";
		// Uses the corner frames; the fallback blocks below switch this prefix to the straight
		// frames.
		m_transporterFramed.Add(frs);
		
        // Each of the eight tests matches one arrangement of an adjacent previous cell and an
        // adjacent next cell, e.g. previous at y+1 and next at x+1 gives -270. The flipped cases
        // mirror the sprite so it turns the other way.
        if (currPos.x + 1 == toPos.x && currPos.y + 1 == fromPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
        }

        if (currPos.x + 1 == fromPos.x && currPos.y + 1 == toPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0);
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.flip = UISprite.Flip.Horizontally;
        }

        if (currPos.x - 1 == fromPos.x && currPos.y + 1 == toPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0);
        }

        if (currPos.x - 1 == toPos.x && currPos.y + 1 == fromPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.flip = UISprite.Flip.Horizontally;
        }

        if (currPos.x - 1 == toPos.x && currPos.y - 1 == fromPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
        }

        if (currPos.x - 1 == fromPos.x && currPos.y - 1 == toPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.flip = UISprite.Flip.Horizontally;
        }

        if (currPos.x + 1 == fromPos.x && currPos.y - 1 == toPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
        }

        if (currPos.x + 1 == toPos.x && currPos.y - 1 == fromPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.flip = UISprite.Flip.Horizontally;
        }

        // If the previous cell shares neither row nor column with this cell, as after a jump, the
        // piece is renamed, given the straight frames and rotated toward the next cell.
        if (currPos.x != fromPos.x && currPos.y != fromPos.y)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.name = "Transporter1_" + currPos.x + "_" + currPos.y;
			frs.prefix="Transportation1_";
            if (toPos.x == currPos.x - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            }
            else if (toPos.x == currPos.x + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
            }
            else if (toPos.y == currPos.y + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            }
            else if (toPos.y == currPos.y - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270);
            }
        }
        else if (currPos.x != toPos.x && currPos.y != toPos.y)
        {
            // Likewise, if the next cell shares neither row nor column, the piece is straight and
            // rotated by the side it was entered from.
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.name = "Transporter1_" + currPos.x + "_" + currPos.y;
			frs.prefix="Transportation1_";
            if (currPos.x == fromPos.x + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
            }
            else if (currPos.x == fromPos.x - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            }
            else if (currPos.y == fromPos.y + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            }
            else if (currPos.y == fromPos.y - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
            }
        }
    }

    /// <summary>
    /// Same placement as the corner, but cloned from the straight template, with the FramedSprite
    /// prefix left as the template has it.
    /// </summary>
    void GeneratePortalLine(Position currPos, Position fromPos, Position toPos)
    {
		m_gridBackImage[currPos.x, currPos.y].layerTranspoter = GameObject.Instantiate(m_TransPorterAni1.gameObject).GetComponent<UISprite>();
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter.name = "Transporter1_" + currPos.x + "_" + currPos.y;
		m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.parent = m_TransPorterAni1.transform.parent;
        m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localScale = m_TransPorterAni1.transform.localScale;
		m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localPosition = new Vector3(m_gameLogic.GetXPos(currPos.x), -m_gameLogic.GetYPos(currPos.x, currPos.y), 0);
		m_gridBackImage[currPos.x, currPos.y].layerTranspoter.depth=2;
		
		m_transporterFramed.Add(m_gridBackImage[currPos.x, currPos.y].layerTranspoter.GetComponent<FramedSprite>());
		
        // An adjacent next cell decides the rotation first, e.g. next at (x, y+1) gives -90.
        if (currPos.x == toPos.x - 1)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
        }
        else if (currPos.x == toPos.x + 1)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
        }
        else if (currPos.y == toPos.y + 1)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
        }
        else if (currPos.y == toPos.y - 1)
        {
            m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
        }
        else if (currPos.x != fromPos.x && currPos.y != fromPos.y)
        {
            if (toPos.x == currPos.x + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
            }
            else if (toPos.x == currPos.x - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            }
            else if (toPos.y == currPos.y + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            }
            else if (toPos.y == currPos.y - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
            }
        }
        else if (currPos.x != toPos.x && currPos.y != toPos.y)
        {
            if (currPos.x == fromPos.x + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
            }
            else if (currPos.x == fromPos.x - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            }
            else if (currPos.y == fromPos.y + 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            }
            else if (currPos.y == fromPos.y - 1)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
            }
        }
        else if (currPos.x == fromPos.x && currPos.y != fromPos.y)
        {
            // When the next cell is not adjacent, a previous cell in the same column keeps the
            // direction away from it, e.g. current (2,5) and previous (2,1) give -90.
            if (currPos.y > fromPos.y)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            }
            else
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
            }
        }
        else if (currPos.x != fromPos.x && currPos.y == fromPos.y)
        {
            // Same for a previous cell in the same row: +x of it gives 0, otherwise -180.
            if (currPos.x > fromPos.x)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
            }
            else
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            }
        }
        else if (currPos.x == toPos.x && currPos.y != toPos.y)
        {
            // A next cell in the same column but farther away, as at a jump, turns the piece
            // toward it.
            if (toPos.y > currPos.y)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -90f);
            }
            else
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -270f);
            }
        }
        else if (currPos.x != toPos.x && currPos.y == toPos.y)
        {
            // A next cell in the same row but farther away gives 0 when it lies toward -x and -180
            // otherwise.
            if (currPos.x > toPos.x)
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, 0f);
            }
            else
            {
                m_gridBackImage[currPos.x, currPos.y].layerTranspoter.transform.localEulerAngles = new Vector3(0, 0, -180f);
            }
        }       
    }
}
