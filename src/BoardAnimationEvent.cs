using UnityEngine;
using Briteto;
using Event = Briteto.Event;

/// <summary>
/// Animation events of the board's gate and pop-ups. The board waits for the countdown and for
/// the closing gate through events; these functions, named in the clips, post them.
/// </summary>
public class BoardAnimationEvent : MonoBehaviour
{
    /// <summary>
    /// End of the lock's "CountDown" clip: the round may start.
    /// </summary>
    public void BoardTimeFinish()
    {
        Briteto.EventManager.Instance.AddEvent(new Event(eEvent.BoardTimeFinish));
    }

    /// <summary>
    /// The gate's "BoardGate_Transition" clip has closed the gate.
    /// </summary>
    public void BoardAnimFinish()
    {
        Briteto.EventManager.Instance.AddEvent(new Event(eEvent.BoardAnimFinish));
    }

    /// <summary>
    /// End of a pop-up's clip ("TimeUp"): the pop-up hides itself.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
