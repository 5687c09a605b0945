/*
 * Lists the states a GIF player can be in, from preprocessing to disabled.
 */
using RBGifDecoder;
using UnityEngine;
using UnityEngine.UI;

namespace GalnoVo
{
    public enum RBPlayingGifState { PreProcessing, Loading, Stopped, Playing, Error, Disabled }

}
