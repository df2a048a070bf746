/*
 * Changes ProCamera2D targets as timeline time passes each clip's start. Every frame it compares
 * the previous and current root time and, in play mode only, adds or removes a clip's target when
 * that clip's start falls between them. The previous time is kept in _currentTime and updated
 * every frame, in the editor as well.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Playables;

public class PC2DAddOrRemoveCameraTargetMixerBehaviour : PlayableBehaviour
{
    private float _currentTime;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        int inputCount = playable.GetInputCount();
        Playable director = playable.GetGraph().GetRootPlayable(0);
        float playableTime = (float)director.GetTime();

        for (int i = 0; i < inputCount; i++)
        {
            var inputPlayable = (ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>)playable.GetInput(i);
            PC2DAddOrRemoveCameraTargetBehaviour input = inputPlayable.GetBehaviour();

            if (Application.isPlaying)
            {
                // Fires once per crossing: with start 2.0, previous 1.98 and current 2.01 it
                // fires, and the next frame has previous 2.01 so it does not repeat. Scrubbing
                // backward never fires, while jumping forward past a start does.
                if (_currentTime <= input.ClipStartTime && playableTime > input.ClipStartTime)
                {
                    if (input.action == PC2DAddOrRemoveCameraTarget.Add)
                        ProCamera2D.Instance.AddCameraTarget(input.cameraTarget);
                    else
                        ProCamera2D.Instance.RemoveCameraTarget(input.cameraTarget);
                }
            }
        }
        _currentTime = playableTime;
    }
}
