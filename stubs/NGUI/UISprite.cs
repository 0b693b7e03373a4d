// Stand-in for NGUI's UISprite: a widget showing one sprite of an atlas.
public class UISprite : UIBasicSprite
{
}
