/*
 * Shows a timed progress bar with a skill icon and a countdown label. StartChanneling sets the
 * icon, duration and direction, shows the panel and resets the bar. Each Update then sets the bar
 * from the time elapsed since the start, until the bar passes its end; at that point the bar
 * resets and the panel hides. Forced progress is in seconds and is added to the elapsed time, so
 * the bar starts part way. StopChanneling ends it early.
 */
using UnityEngine;

public class ChannelingHUDItem : MonoBehaviour 
{

	#region Public members

	public dfProgressBar    ProgressBar;
	public dfLabel          TimeLabel;
    public dfTextureSprite  SkillTextureSprite;
	
	#endregion
	
	private dfPanel _panelContainer;
	private float   _channelingTime;
    private float   _forcedProgress;
    private float   _progressUnit;
	private float _starTime;
    private bool reversed;
    private bool _calculateProgress;
	private float _finishTime;

    public void Awake()
	{
        _panelContainer = this.GetComponent<dfPanel>();
		
		this.Hide();
		
		Assets._Debug.DebugManager.Assert(this._panelContainer != null, "There is no dfPanel in ChannelingHUDItem prefab!");
	}
	
	public void StartChanneling(float channelingTime, Texture2D icon, float forceProgress = 0, bool reversed = false)
	{
        // A null icon keeps whatever icon is already shown.
        if (icon != null && this.SkillTextureSprite.Texture != icon)
        {
            this.SkillTextureSprite.Texture = icon;
        }

        _forcedProgress = forceProgress;
		_channelingTime = channelingTime;
        this.reversed = reversed;
		this.Show();
		
		this.CalculateProgress();
	}
	
	private void CalculateProgress()
	{
		_calculateProgress = true;
		_starTime = Time.time;
		_finishTime = Time.time + this._channelingTime;
		this.TimeLabel.Text = Mathf.CeilToInt(_channelingTime).ToString();

        if (this.reversed)
        {
            ProgressBar.Value = 1f;
        }
        else
        {
            ProgressBar.Value = 0f;
        }
	}
	
	public void Update()
	{
		if (!_calculateProgress)
		{
			return;
		}
		
		if (reversed)
		{
            // The end check reads the value written on the previous frame, so the bar hides one
            // frame after it crosses zero. Reversed example: a 4 s channel with 1 s elapsed and 1
            // s forced progress gives 1 - 0.5 = 0.5 and a label of 2.
            if (ProgressBar.Value > 0)
			{
                ProgressBar.Value = (1 - ((Time.time - _starTime + _forcedProgress) / this._channelingTime));
                this.TimeLabel.Text = Mathf.CeilToInt(_starTime + _channelingTime - _forcedProgress - Time.time).ToString();
                return;
            }
			else
			{
				ProgressBar.Value = 1;
			}
		}
		else
		{
			if (ProgressBar.Value < 1)
			{
				// Progress is (now - start + forceProgress) / channelingTime. With 4 s, 1 s
				// elapsed and no forced progress, that gives 0.25.
				ProgressBar.Value = (Time.time - _starTime + _forcedProgress) / this._channelingTime;
                this.TimeLabel.Text = Mathf.CeilToInt(_starTime + _channelingTime - _forcedProgress - Time.time).ToString();
                return;
            }
			else
			{
				ProgressBar.Value = 0;
			}
		}

		_calculateProgress = false;
		Hide();
	}	
	
	public void StopChanneling(Texture2D icon = null)
	{
        // A differing icon means another skill's icon is on the bar, so the call is ignored; with
        // no icon the bar always stops.
        if (icon != null && this.SkillTextureSprite.Texture != icon)
        {
            return;
        }

        _channelingTime = 0;
        _forcedProgress = 0;
		
        ProgressBar.Value = 0;
		
		this.Hide();
	}
	
	public void Hide()
	{
		this._panelContainer.Hide();
	}
	
	public void Show()
	{
		this._panelContainer.Show();
	}
}
