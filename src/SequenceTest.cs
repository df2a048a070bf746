/*
 * Exercises the Sequence helper from Start. One chain logs, waits and logs again. Another runs the
 * Coroutine iterator as an action. Fade lowers the sprite's alpha by 0.1 per pass. Each Fade call
 * builds a new sequence whose last action calls Fade again, so the shared field f carries the
 * alpha from one pass to the next until it reaches zero.
 */
using System.Collections;
using AlreNor.Services.DevTools;
using UnityEngine;

public class SequenceTest : MonoBehaviour
{
    private SpriteRenderer renderer;

    private void Start()
    {
        renderer = GetComponent<SpriteRenderer>();
        // Declared before it is assigned so the action lambdas can capture the variable, since the
        // first action reads IsRunning through it.
        Sequence sequence = null;
        sequence =
            Sequence.Create()
                    .AddAction(() =>
                               {
                                   Debug.Log("first action " + sequence.IsRunning);
                               })
                    .AddDelay(5)
                    .AddAction(() =>
                               {
                                   Debug.Log("second action");
                               });
        Debug.Log(sequence.IsRunning);
        sequence.Run(0);

        Fade();
        Sequence.Create().AddAction(Coroutine()).Run();
    }

    private IEnumerator Coroutine()
    {
        for (int i = 0; i < 10; ++i)
        {
            Debug.Log("i →" + i);
            yield return null;
        }
    }


    private float f = 1;

    private void Fade()
    {
        Sequence sequence = null;
        sequence = Sequence.Create()
                           .AddAction(() =>
                                      {
                                          // f starts at 1 and drops 0.1 per pass, so this stop
                                          // branch is reached after about ten passes. The null
                                          // check covers a run before the capture is assigned.
                                          if (f <= 0 && sequence != null)
                                          {
                                              sequence.StopNow();
                                              return;
                                          }

                                          Color color = renderer.material.color;
                                          f -= 0.1f;
                                          color.a = f;
                                          Debug.Log(color);
                                          renderer.material.color = color;
                                      })
                           .AddFrameDelay(1)
                           .AddAction(Fade);
        sequence.Run();
    }
}
