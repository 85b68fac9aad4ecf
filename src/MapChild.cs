/*
 * Builds one pooled road piece from a PlayerState code. SetType clears every visual first, copies
 * the code into the piece's own playerState, and turns on the child object that fits the current
 * and previous direction: start, end, straight, jump or a turn piece. For straight pieces it also
 * sets the rotation. The generator then calls SetScale to stretch straight pieces and may link a
 * corner, jump border or trash object through the public fields. Run shows or hides the piece
 * together with those attachments, and GetRotateByType gives the slope used to align trash.
 */
using UnityEngine;
using System;
using System.Linq;
using MidiCS;
using DG.Tweening;
using UnityEngine.UI;

public class MapChild : MonoBehaviour
{
    /// <summary>
    /// Shown only for codes whose mapType is at or above MapType.UP; MapRegenaration.Reset hides it
    /// and shows star instead on checkpoint pieces.
    /// </summary>
    public GameObject action;
    public GameObject star;

    public GameObject upright;
    public GameObject upleft;

    public GameObject rightup;
    public GameObject leftup;

    public GameObject normal;
    public GameObject small;

    public GameObject start;
    public GameObject end;
    public GameObject jump;

    /// <summary>
    /// Assigned by the generator after SetType; Reset drops corner, jumpEnd and trash so a reused
    /// piece does not toggle attachments from its previous use.
    /// </summary>
    public GameObject corner;
    public GameObject jumpEnd;

    public TrashChild trash;

    /// <summary>
    /// Records which variant is showing, written by SetType and SetScale; SetRandomSprite is its
    /// only reader.
    /// </summary>
    private MapType actualType;
    /// <summary>
    /// The piece's own copy of its code. MapRegenaration queues this object as a player action and
    /// marks stars on it, so SetType copies fields into it instead of keeping the caller's
    /// instance.
    /// </summary>
    public PlayerState playerState = new PlayerState();

    /// <summary>
    /// Returns the pooled piece to a blank state: every variant child hidden, rotation 0, scale 1
    /// and attachment links cleared. SetType calls it first so visuals from an earlier spawn do not
    /// stay visible.
    /// </summary>
    private void Reset()
    {
        this.action.SetActive(false);
        this.star.SetActive(false);

        this.upright.SetActive(false);
        this.upleft.SetActive(false);

        this.rightup.SetActive(false);
        this.leftup.SetActive(false);

        this.normal.SetActive(false);
        this.small.SetActive(false);
        this.jump.SetActive(false);

        this.start.SetActive(false);
        this.end.SetActive(false);

        this.transform.SetRotation2D(0);
        this.transform.SetScale(1);

        this.trash = null;
        this.corner = null;
        this.jumpEnd = null;
    }

    /// <summary>
    /// Shows or hides the piece with its corner and jump border. Trash is included only while
    /// MapRegenaration.instance.onTrash is set, so switching trash off keeps it hidden as the
    /// visible window moves.
    /// </summary>
    public void Run(bool active, bool animate)
    {
        this.gameObject.SetActive(active);
        if(this.corner != null)
        {
            this.corner.SetActive(active);
        }
        if(this.jumpEnd != null)
        {
            this.jumpEnd.SetActive(active);
        }
        if(this.trash != null && MapRegenaration.instance.onTrash)
        {
            this.trash.SetActive(active);
        }
    }

    /// <summary>
    /// Picks the visible variant from the code's direction and the previous direction preType. A
    /// straight continuation shows jump or normal and rotates it: 0 when vertical, 45 for LEFTUP
    /// and -45 for RIGHTUP. A continuation is the same direction, or UP or NORMAL after UP or
    /// NORMAL. A change of direction shows a turn piece instead: UP after LEFTUP shows leftup, and
    /// RIGHTUP after UP shows upright. Pairs not handled, such as LEFTUP after RIGHTUP, leave no
    /// variant child active.
    /// </summary>
    public void SetType(PlayerState code, MapType preType)
    {
        this.Reset();

        this.playerState.mapType = code.mapType;
        this.playerState.isJump = code.isJump;
        this.playerState.atTime = code.atTime;
        this.playerState.isSmall = code.isSmall;
        // Stars are set later by MapRegenaration.Reset, so every fresh code starts without one.
        this.playerState.isStar = false;

        this.action.SetActive(this.playerState.mapType >= MapType.UP);

        if (this.playerState.mapType == MapType.START)
        {
            this.start.SetActive(true);
            this.actualType = MapType.START;
        }
        else if (this.playerState.mapType == MapType.END)
        {
            this.end.SetActive(true);
            this.actualType = MapType.END;
        }
        else if (this.playerState.mapType == MapType.NORMAL)
        {
            // The jump variant is used only by pieces whose name contains "v"; other pieces show
            // jump codes as normal.
            if (this.playerState.isJump && this.isNewVersion())
            {
                this.jump.SetActive(true);
                this.actualType = MapType.JUMP;
            }
            else
            {
                this.normal.SetActive(true);
                this.actualType = MapType.NORMAL;
            }
            // A NORMAL segment takes the slope of the previous action, so it lies along the
            // direction of travel.
            if(preType == MapType.UP || preType == MapType.NORMAL)
            {
                this.transform.SetRotation2D(0);
            }else if(preType == MapType.LEFTUP)
            {
                this.transform.SetRotation2D(45);
            }else if(preType == MapType.RIGHTUP)
            {
                this.transform.SetRotation2D(-45);
            }
        }
        else if (this.playerState.mapType == MapType.UP)
        {
            // Coming from vertical travel, UP stays straight; coming from a diagonal it shows the
            // turn piece that bends back to vertical.
            if(preType== MapType.UP || preType == MapType.NORMAL)
            {
                if (this.playerState.isJump && this.isNewVersion())
                {
                    this.jump.SetActive(true);
                    this.actualType = MapType.JUMP;
                }
                else
                {
                    this.normal.SetActive(true);
                    this.actualType = MapType.NORMAL;
                }
                this.transform.SetRotation2D(0);
            }else if(preType == MapType.LEFTUP)
            {
                this.leftup.SetActive(true);
                this.actualType = MapType.LEFTUP;
            }else if(preType == MapType.RIGHTUP)
            {
                this.rightup.SetActive(true);
                this.actualType = MapType.RIGHTUP;
            }
        }else if (this.playerState.mapType == MapType.RIGHTUP)
        {
            // RIGHTUP after RIGHTUP continues the diagonal at -45; after UP or NORMAL it shows the
            // upright bend instead.
            if(preType == MapType.RIGHTUP)
            {
                if (this.playerState.isJump && this.isNewVersion())
                {
                    this.jump.SetActive(true);
                    this.actualType = MapType.JUMP;
                }
                else
                {
                    this.normal.SetActive(true);
                    this.actualType = MapType.NORMAL;
                }
                this.transform.SetRotation2D(-45);
            }
            else if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                this.upright.SetActive(true);
                this.actualType = MapType.RIGHT;
            }
        }
        else if (this.playerState.mapType == MapType.LEFTUP)
        {
            if (preType == MapType.LEFTUP)
            {
                if (this.playerState.isJump && this.isNewVersion())
                {
                    this.jump.SetActive(true);
                    this.actualType = MapType.JUMP;
                }
                else
                {
                    this.normal.SetActive(true);
                    this.actualType = MapType.NORMAL;
                }
                this.transform.SetRotation2D(45);
            }
            else if (preType == MapType.UP || preType == MapType.NORMAL)
            {
                this.upleft.SetActive(true);
                this.actualType = MapType.LEFT;
            }
        }
    }

    /// <summary>
    /// Straight variants report their own rotation (0, 45 or -45). Turn pieces report the middle of
    /// the bend: 22.5 for leftup or upleft, and -22.5 otherwise. A piece with no variant active
    /// also gets -22.5.
    /// </summary>
    public float GetRotateByType()
    {
        if(this.normal.activeSelf || this.small.activeSelf || this.jump.activeSelf || this.start.activeSelf || this.end.activeSelf)
        {
            return this.transform.GetRotation2D();
        }else if(this.leftup.activeSelf || this.upleft.activeSelf)
        {
            return 22.5f;
        }
        else
        {
            return -22.5f;
        }
    }

    /// <summary>
    /// Tests the GameObject's name for the letter v. SetType and MapRegenaration use the result to
    /// choose between resizing sprites and scaling the transform.
    /// </summary>
    public bool isNewVersion()
    {
        return this.name.Contains("v");
    }

    /// <summary>
    /// Stretches a straight piece to length y. An x below 1 picks the small variant; otherwise
    /// normal is used. Child 0's SpriteRenderer size.y becomes y, and child 1 gets Y scale y while
    /// keeping its X scale. For example, SetScale(0.5f, 2) shows small with size.y 2 and a child Y
    /// scale of 2.
    /// </summary>
    public void SetScale(float x, float y)
    {
        this.small.SetActive(x < 1);
        this.normal.SetActive(x >= 1);
        if (x < 1)
        {
            var size = this.small.transform.GetChild(0).GetComponent<SpriteRenderer>().size;
            size.y = y;

            float scaleX = this.small.transform.GetChild(1).GetScaleX();
            this.small.transform.GetChild(0).GetComponent<SpriteRenderer>().size = size;
            this.small.transform.GetChild(1).SetScale(scaleX, y);

            // Only the small branch records a new variant; the normal branch keeps what SetType
            // stored.
            this.actualType = MapType.SMALL;
        }
        else
        {
            var size = this.normal.transform.GetChild(0).GetComponent<SpriteRenderer>().size;
            size.y = y;

            this.normal.transform.GetChild(0).GetComponent<SpriteRenderer>().size = size;
            float scaleX = this.normal.transform.GetChild(1).GetScaleX();
            this.normal.transform.GetChild(1).SetScale(scaleX, y);
        }
    }

    public void SetRandomSprite()
    {
        switch (this.actualType)
        {
            case MapType.NORMAL:

                break;
            case MapType.SMALL:

                break;
            case MapType.JUMP:

                break;
            case MapType.LEFT:

                break;
            case MapType.LEFTUP:

                break;
            case MapType.RIGHT:

                break;
            case MapType.RIGHTUP:

                break;
        }
    }
}
