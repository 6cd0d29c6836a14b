/*
 * Draws a full-screen overlay in OnGUI on every GUI pass. It is either an alpha fade or a grid of
 * black cells that grows or shrinks one cell at a time. BeginFade and BeginTransition set the
 * direction (1 out, -1 in) and return fadeTime. A scene load starts an in-transition, and drawing
 * stops once an in-transition passes its end.
 */
using UnityEngine;

public class Fading : MonoBehaviour
{
    public float fadeTime = 0.8f;
	public string type = "fade";
	public Texture2D fadeOutTexture;
    private bool isEnabled = true;
	private int drawDepth = -1000;
    /// <summary>
    /// It starts opaque with fadeDir -1, so a new scene fades in first.
    /// </summary>
    private float alpha = 1.0f;
    private int fadeDir = -1;

	// For rect
	private float prevTime;
	private int rowWidth;
	private int columnHeight;
	private int row = 4;
	private int column = 5;
	private float interval;
	private int index;

    void OnGUI()
    {
        if (!isEnabled)
            return;
		
		switch(type)
		{
		case "":
		case "fade":
			// Fade out
			alpha += fadeDir * (1 / fadeTime) * Time.deltaTime;
			// Drawing stops 0.1 past fully transparent.
			if(fadeDir == -1 && alpha < 0.0f-0.1f)
			{
				isEnabled = false;
			}
			GUI.color = new Color (GUI.color.r, GUI.color.g, GUI.color.b, alpha);
			GUI.depth = drawDepth;
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), fadeOutTexture);
			break;
		case "rect":
			// index moves one cell per interval. With fadeTime 0.8, the interval is 0.8 × 0.8 / 20
			// = 0.032 seconds.
			if(Time.time-prevTime > interval)
			{
				prevTime = Time.time;
				index = fadeDir == 1 ? index+1 : index-1;
				if(fadeDir == -1 && index < -1)
				{
					isEnabled = false;
				}
			}
			GUI.color = Color.black;
			GUI.depth = drawDepth;
			// The first rectangle covers index%row cells of column index/row. The second covers
			// the index/row full columns before it.
			GUI.DrawTexture(new Rect(0, 0, rowWidth*(index/row+1), columnHeight*(index%row)), fadeOutTexture);
			GUI.DrawTexture(new Rect(0, 0, rowWidth*(index/row), Screen.height), fadeOutTexture);
			break;
		}
    }
	public float BeginFade (int direction)
	{
		isEnabled = true;
		index = 0;
		fadeDir = direction;
		return fadeTime;
	}
	/// <summary>
	/// Begins the transition.
	/// </summary>
	/// <returns>The length of the transition.</returns>
	/// <param name="direction">Direction. -1:FadeIn, 1:FadeOut.</param>
	public float BeginTransition(int direction)
	{
        isEnabled = true;
        prevTime = Time.time;
		fadeDir = direction;
		interval = fadeTime*0.8f / row / column;
		// Out starts at one cell and in starts at all 20 cells.
		index = direction == 1 ? 1 : row*column;
		rowWidth = Screen.width / column + 1;
		columnHeight = Screen.height / row + 1;
		return fadeTime;
	}
	public float FadeOut()
	{
		return BeginTransition(1);
	}
	void OnLevelWasLoaded()
	{
        Log.p("シーンロード完了 ");
		BeginTransition(-1);
	}
	void OnLevelWasLoaded(int index)
	{
        Log.p("シーンロード完了 " + index);
        BeginTransition(-1);
	}
}
