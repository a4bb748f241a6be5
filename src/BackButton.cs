/*
 * Slides the back button horizontally between a hidden and a showing x while keeping its current
 * y, with z fixed at -100. The percentVisible property is the single control value:
 * SetPercentVisible and the non-animated Show/Hide set it at once, while the animated ones tween
 * it linearly over half a second. Each frame Update passes it through an EaseOutBack curve, so the
 * button can briefly overshoot the showing spot.
 */
using UnityEngine;

public class BackButton : MonoBehaviour
{
    private Vector3 hiddenPosition = new Vector3(-200, 1880, -100);

    private Vector3 showingPosition = new Vector3(-64, 1880, -100);

    private Holoville.HOTween.TweenVar visibleTween;

    private float _percentVisible;
    public float percentVisible
    {
        get { return this._percentVisible; }
        set { this._percentVisible = value; }
    }
    private void Awake()
    {
    	this.hiddenPosition.y = this.transform.localPosition.y;
    	this.showingPosition.y = this.transform.localPosition.y;
    }

	private void Start()
	{
        // Maps a visibility fraction from 0 to 1 onto an eased 0 to 1 that Update uses as the
        // blend weight.
        this.visibleTween = new Holoville.HOTween.TweenVar(0f, 1f, 1f, Holoville.HOTween.EaseType.EaseOutBack);
	}

    private void Update()
    {
        // The y is re-read every frame, so vertical moves made elsewhere are kept. The blend only
        // changes x, by 136 across the range: at weight 0.5, x = -200 + 68 = -132.
        this.hiddenPosition.y = this.transform.localPosition.y;
        this.showingPosition.y = this.transform.localPosition.y;
        Vector3 between = this.showingPosition - this.hiddenPosition;
        this.transform.localPosition = this.hiddenPosition + (between * this.visibleTween.Update(this.percentVisible));
    }
    public void SetPercentVisible(float percent)
    {
        // Stops any running Show/Hide tween on this object, so it cannot overwrite the value set
        // here.
        Holoville.HOTween.HOTween.Kill(this);
        this.percentVisible = percent;
    }
    public void Show()
    {
        Show(true);
    }
    public void Show(bool animated)
    {
        if (animated)
        {
            Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
            parms.Ease(Holoville.HOTween.EaseType.Linear);
            // HOTween finds the property by this name, so it must match the public percentVisible
            // property.
            parms.Prop("percentVisible", 1.0f);

            Holoville.HOTween.HOTween.To(this, 0.5f, parms);
        }
        else
        {
            this.percentVisible = 1.0f;
        }
    }

    public void Hide()
    {
        Hide(true);
    }

    public void Hide(bool animated)
    {
        if (animated)
        {
            Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
            parms.Ease(Holoville.HOTween.EaseType.Linear);
            parms.Prop("percentVisible", 0.0f);

            Holoville.HOTween.HOTween.To(this, 0.5f, parms);
        }
        else
        {
            this.percentVisible = 0.0f;
        }
    }

    public void SetLayer(string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        gameObject.layer = layer;
        // The search includes the object itself and skips inactive children.
        foreach (var t in gameObject.GetComponentsInChildren<Transform>())
        {
            t.gameObject.layer = layer;
        }
    }
}
