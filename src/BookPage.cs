/*
 * Holds one page's settings: its text lines, narration delay and timing, tall-screen factors and
 * credits XML.
 */
using System.Xml;

public class BookPage {

	public string nonWordChars;
	public float tallPositionFactor;
	public float tallScaleFactor;
	public float voDelay;
	public float[] voTiming;
	public XmlNode creditsXML;
	public string[] pageCopy;
	public string[] pageLargeCopy;
	public string tipCopy;

}
