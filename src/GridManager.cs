using UnityEngine;

public class GridManager : MonoBehaviour {

    public int xCoord;                          // X coordinate information of the grid.
    public int yCoord;                          // Y coordinate information of the grid.

    public BoxCollider2D collider;              // Colliders of the tiles.

    public ParticleSystem breakFX;              // Breaking FX of the tile.
    public ParticleSystem matchFX;              // Breaking FX of the ring.

    public GameObject highlighter;              // Highligher of the Tile.

    public Animator paintAnimator;              // Animator of the brush.
    public SpriteRenderer paintAnimationRenderer;    // Renderer of the paint animation.

    public Animator innerCircleAnimator;        // Animator of the innerCircle.
    public SpriteRenderer innerCircleRenderer;  // Renderer of the innerCircle.
    public SpriteRenderer outerRingRenderer;    // Renderer of the outerRing.
    public bool animationIsOn;                  // Is the match animation on?

    public AudioClip paintSplatClip;            // Sound of the brush.
    public AudioClip ringBreakClip;             // Sound of the break.

    // Ring in the tile.
    public RingObjectController ringWithin;

    public void Update()
    {
        // If the animation is on, do everything below and turn off the animation after 0.6 seconds.
        if (animationIsOn)
        {
            animationIsOn = false;
            Invoke("StopRingAnimation", 0.6f);
        }
    }

    /// <summary>
    /// Stops the inner circle animation of the tile.
    /// </summary>
    public void StopRingAnimation()
    {
        innerCircleAnimator.gameObject.SetActive(false);

        // If there is a ring in the box, reactivate that rings renderer.
        // The innerCircle entered this ring, match happened and we changed it to 0. We just turned off the animation so, update it now.
        if (ringWithin != null)
        {
            ringWithin.innerCircleRend.enabled = true;
            ringWithin.outerRingRend.enabled = true;
        }

    }


}
