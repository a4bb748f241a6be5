/// <summary>
/// One sequence step naming a pose, a time, an onComplete string and an ease.
/// </summary>
public class SpiffySequencePose {

	public string poseName;
	public float time;
	public string onComplete;
	public string easeType;

}
