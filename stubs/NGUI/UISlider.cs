// Stand-in for NGUI's UISlider: a progress bar that the player moves.
public class UISlider : UIProgressBar
{
}
