/*
 * Lets staff edit one song record. Show copies a Track into the input fields and locks them when
 * the index is below 3. ValidateTrack checks the fields and rebuilds tempTrack from them, and
 * Save, Preview and Delete each validate first and then act on that tempTrack. Save asks for
 * confirmation before writing tempTrack to the online database through FirebaseHelper, and Delete
 * confirms before removing it.
 * Preview and a successful save both place tempTrack into the shared GameUIManager current stage
 * and track and redraw the current stage card, so the picker shows the edited song.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using LitJson;

public class PopupTrackEditor : MonoBehaviour
{
    public InputField trackIndex;
    public InputField trackId;
    public InputField trackName;
    public InputField trackUrlAudio;
    public InputField trackUrlMidi;
    public Text trackUpdateTime;
    public Toggle trackIsPublished;
    public Button trackDel;
    public Button trackSave;
    public Button trackPreview;

    /// <summary>
    /// Set only by a successful ValidateTrack in this class. Save, Preview and Delete validate
    /// first, so UpdateTrack and DeleteTrack act on the fields as they are now shown.
    /// </summary>
    public Track tempTrack;

    public UIAnimation anim;

    


    #region Default script

    /// <summary>
    /// A null track does nothing and the popup stays hidden.
    /// </summary>
    public void Show(Track track)
    {
        if (track != null)
        {
            if (string.IsNullOrEmpty(track.urlAudio))
            {
                // The placeholder is written into the caller's Track, not only into the field. A
                // track shown with this text fails the http check in ValidateTrack until a real
                // URL is typed.
                track.urlAudio = "offline content";
            }

            if (string.IsNullOrEmpty(track.urlMidi))
            {
                track.urlMidi = "offline content";
            }

            trackIndex.text = track.index.ToString();
            trackId.text = track.id;
            trackName.text = track.name;
            trackIsPublished.isOn = track.isPublished;
            trackUpdateTime.text = track.updateTime;
            trackUrlAudio.text = track.urlAudio;
            trackUrlMidi.text = track.urlMidi;

            // Tracks with index 0, 1 or 2 are read-only: every field and button is disabled, so
            // they can be viewed but not saved, previewed or deleted.
            if (track.index < 3)
            {
                trackIndex.interactable = false;
                trackId.interactable = false;
                trackName.interactable = false;
                trackUrlAudio.interactable = false;
                trackUrlMidi.interactable = false;
                trackDel.interactable = false;
                trackSave.interactable = false;
                trackPreview.interactable = false;
                trackIsPublished.interactable = false;
            }
            else
            {
                trackIndex.interactable = true;
                trackId.interactable = true;
                trackName.interactable = true;
                trackUrlAudio.interactable = true;
                trackUrlMidi.interactable = true;
                trackDel.interactable = true;
                trackSave.interactable = true;
                trackPreview.interactable = true;
                trackIsPublished.interactable = true;
            }

            anim.Show();
        }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure with an error toast and false. Only when
    /// every check passes is tempTrack rebuilt and true returned.
    /// </summary>
    bool ValidateTrack()
    {
        if (string.IsNullOrEmpty(trackIndex.text))
        {
            GameUIManager.Toast.ShowError("Index is required!");
            return false;
        }

        if (string.IsNullOrEmpty(trackId.text))
        {
            GameUIManager.Toast.ShowError("Id is required!");
            return false;
        }

        if (string.IsNullOrEmpty(trackName.text))
        {
            GameUIManager.Toast.ShowError("Name is required!");
            return false;
        }

        if (string.IsNullOrEmpty(trackUrlAudio.text))
        {
            GameUIManager.Toast.ShowError("Url Audio is required!");
            return false;
        }

        if (!string.IsNullOrEmpty(trackUrlAudio.text) && !trackUrlAudio.text.Contains("http"))
        {
            GameUIManager.Toast.ShowError("Url Audio is online content required");
            return false;
        }

        if (string.IsNullOrEmpty(trackUrlMidi.text))
        {
            GameUIManager.Toast.ShowError("Url Midi is required!");
            return false;
        }

        if (!string.IsNullOrEmpty(trackUrlMidi.text) && !trackUrlMidi.text.Contains("http"))
        {
            GameUIManager.Toast.ShowError("Url Midi is online content required ");
            return false;
        }

        int index;
        if (!int.TryParse(trackIndex.text, out index))
        {
            GameUIManager.Toast.ShowError("Index must be a number!");
            return false;
        }

        // updateTime is the local clock as a string.
        tempTrack = new Track()
        {
            index = index,
            id = trackId.text,
            name = trackName.text,
            urlAudio = trackUrlAudio.text,
            urlMidi = trackUrlMidi.text,
            isPublished = trackIsPublished.isOn,
            updateTime = DateTime.Now.ToString()
        };

        // note and source are the asset names GameUIManager.GetAssetName derives from the new
        // track, one per content type.
        if (!string.IsNullOrEmpty(tempTrack.urlMidi))
            tempTrack.note = GameUIManager.GetAssetName<byte[]>(tempTrack);

        if (!string.IsNullOrEmpty(tempTrack.urlAudio))
            tempTrack.source = GameUIManager.GetAssetName<AudioClip>(tempTrack);

        // This runs on every successful validation, Preview included, so whatever
        // AssetBundlesHelper keeps under these two names is dropped before the track is used.
        AssetBundlesHelper.instance.Delete(tempTrack.note);
        AssetBundlesHelper.instance.Delete(tempTrack.source);
        return true;
    }

    /// <summary>
    /// The confirmation text depends on the publish toggle. UpdateTrack runs only if the box is
    /// confirmed.
    /// </summary>
    public void Save()
    {
        if (ValidateTrack())
        {
            var notice = trackIsPublished.isOn
                ? "Do you want to update \n" + tempTrack.name + "\nwith status is publish"
                : "Do you want to update \n" + tempTrack.name + "\nwith status is hide to test";

            GameUIManager.MesBox.Show("Update content", notice, string.Empty, false,
            () =>
            {
                UpdateTrack();
            }, null);
        }
    }

    /// <summary>
    /// Nothing is written to the database here. Setting unlock to 1 makes StageView treat the
    /// current stage as playable, so the edited track can be tried at once.
    /// </summary>
    public void Preview()
    {
        if (ValidateTrack())
        {
            GameUIManager.curStage.unlock = 1;

            GameUIManager.curTrack = tempTrack;
            GameUIManager.curStageView.FillData(GameUIManager.curStage, GameUIManager.curTrack);

            GameUIManager.Toast.ShowNotice("Now you can go back to preview content!");
        }
    }

    /// <summary>
    /// On success it mirrors Preview. For a published track it also offers to reload the whole
    /// content list through ResetGameData(false). The loading toast is hidden after either outcome.
    /// </summary>
    void UpdateTrack()
    {
        GameUIManager.Toast.ShowLoading("Updating content... please wait!", 5);
        GameUIManager.instance.StartCoroutine(FirebaseHelper.SetGameContent(tempTrack, (result, status) =>
        {
            if (result == FirebaseStatus.IsCompleted)
            {
                trackUpdateTime.text = tempTrack.updateTime;

                GameUIManager.curStage.unlock = 1;
                GameUIManager.curTrack = tempTrack;
                GameUIManager.curStageView.FillData(GameUIManager.curStage, GameUIManager.curTrack);

                GameUIManager.Toast.ShowNotice(status);

                if (tempTrack.isPublished)
                {
                    GameUIManager.MesBox.Show("Update content", "Are you want to reload content list?", string.Empty, false,
                    () =>
                    {
                        GameUIManager.instance.ResetGameData(false);
                    }, null);
                }
            }
            else
            {
                GameUIManager.Toast.ShowError(status);
            }
            GameUIManager.Toast.Hide(false);
        }));
    }

    public void Delete()
    {
        if (ValidateTrack())
        {
            GameUIManager.MesBox.Show("Delete content", "Are you sure you want to delete this content?", string.Empty, false,
               () =>
               {
                   DeleteTrack();
               }, null);
        }
    }

    /// <summary>
    /// On success the content list is reloaded through ResetGameData(false), so the deleted
    /// track's card goes, and the popup closes. On failure the popup stays open with the error shown.
    /// </summary>
    void DeleteTrack()
    {
        GameUIManager.Toast.ShowLoading(string.Empty, 5);
        GameUIManager.instance.StartCoroutine(FirebaseHelper.RemoveGameContent(tempTrack, (result, status) =>
        {
            if (result == FirebaseStatus.IsCompleted)
            {
                GameUIManager.instance.ResetGameData(false);

                GameUIManager.Toast.ShowNotice(status);
                anim.Hide();
            }
            else
            {
                GameUIManager.Toast.ShowError(status);
            }
            GameUIManager.Toast.Hide(false);
        }));
    }
    #endregion
}
