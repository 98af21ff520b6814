/*
 * Drives a world-space speech bubble. Each frame it lays out a background image behind a child
 * Text, sized to the full message, then writes a partly revealed copy of content into that Text.
 * shownPercent sets how much is revealed, and hidden characters still take up room in the Text.
 * The bubble's target object and offset live on the SyncPosition component on the same object, and
 * its sorting lives on its Canvas. An optional clip plays as the revealed length changes in small
 * steps, through a child AudioSource created on first use.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Text;

namespace Clock
{
    [RequireComponent( typeof( Canvas ), typeof( SyncPosition ) )]
    [ExecuteInEditMode]
    public class TalkBubble : MonoBehaviour
    {
        private const char nonBreakingSpace = '\u00A0';
        private const char normalSpace = ' ';

        /// <summary>
        /// Visible text used to measure the reveal. With rich text on it is content passed through
        /// Helper.RichTextGetContent, otherwise content as is. UpdateContent compares its length
        /// with the count of non-tag characters written.
        /// </summary>
        public string fixedContent
        {
            get
            {
                if ( text.supportRichText )
                {
                    return Helper.RichTextGetContent( content );
                }
                return content;
            }
        }

        public string runtimeContent
        {
            get
            {
                return content;
            }

            set
            {
                content = value;
                // Lays out the background at once rather than waiting for the next Update.
                UpdateComponentLayout();
            }
        }

        public enum Alignment
        {
            TopLeft,
            TopMiddle,
            TopRight,
            BottomLeft,
            BottomMiddle,
            BottomRight
        }

        /// <summary>
        /// Full message, possibly with rich-text tags. UpdateContent never edits it and writes its
        /// partial copy into text.text instead.
        /// </summary>
        [ TextArea]
        public string   content = string.Empty;

        [Space(10)]
        public int fontSize = 16;
        /// <summary>
        /// Fraction of fixedContent revealed, with the character count truncated, so 7 characters
        /// at 0.5 reveal 3.
        /// </summary>
        [Range(0, 1)]
        public float    shownPercent = 1.0f;

        public Alignment alignment;

        /// <summary>
        /// Applied every frame to every CanvasRenderer under this object, so background and text
        /// fade together.
        /// </summary>
        [Range( 0, 1 )]
        public float alpha;

        /// <summary>
        /// Gap between the text bounds and the background edge on every side.
        /// </summary>
        public float padding = 0.2f;

        /// <summary>
        /// Copied into the AudioSource only when it is first created; later changes do not reach
        /// it.
        /// </summary>
        [Range(0, 1)]
        public float    volume = 1.0f;

        public Vector2 size
        {
            // Panel size multiplied by its local scale, so a 200x100 panel at scale 0.01 reports
            // 2x1.
            get
            {
                RectTransform panel = this.GetComponent<RectTransform>();

                Vector2 temp = panel.sizeDelta;
                temp.x *= panel.localScale.x;
                temp.y *= panel.localScale.y;
                return temp;
            }

            set
            {
                RectTransform panel = this.GetComponent<RectTransform>();

                // A zero scale would make the division below undefined, so the set is ignored.
                if ( panel.localScale.x == 0 || panel.localScale.y == 0 )
                {
                    return;
                }
                Vector2 temp = value;
                temp.x /= panel.localScale.x;
                temp.y /= panel.localScale.y;
                panel.sizeDelta = temp;
            }
        }

        public Vector3 offset
        {
            get
            {
                return GetComponent<SyncPosition>().offset;
            }

            set
            {
                GetComponent<SyncPosition>().offset = value;
                // Sends DoSyncPosition by name to the scripts on this GameObject right after
                // storing the offset.
                GetComponent<SyncPosition>().SendMessage( "DoSyncPosition" );
            }
        }

        public GameObject talker
        {
            get
            {
                Transform target = GetComponent<SyncPosition>().target;
                return target != null ? target.gameObject : null;
            }

            set
            {
                // Stores the talker's Transform as the SyncPosition target; null clears it.
                if ( value != null )
                {
                    GetComponent<SyncPosition>().target = value.transform;
                }
                else
                {
                    GetComponent<SyncPosition>().target = null;
                }
            }
        }

        public string   sortingLayerName
        {
            get
            {
                return this.GetComponent<Canvas>().sortingLayerName;
            }

            set
            {
                this.GetComponent<Canvas>().sortingLayerName = value;
            }
        }

        public int     sortingOrder
        {
            get
            {
                return this.GetComponent<Canvas>().sortingOrder;
            }

            set
            {
                this.GetComponent<Canvas>().sortingOrder = value;
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the Inspector. It forces
        /// world-space rendering and picks up direct children named Image and Text.
        /// </summary>
        private void Reset()
        {
            Canvas canvas = this.GetComponent<Canvas>();
            RectTransform panel = this.GetComponent<RectTransform>();

            if ( panel == null )
            {
                return;
            }

            canvas.renderMode = RenderMode.WorldSpace;

            Transform imageT = panel.Find( "Image" );
            if ( imageT != null )
            {
                background = imageT.GetComponent<Image>();
            }
            Transform textT = panel.Find( "Text" );
            if ( textT != null )
            {
                text = textT.GetComponent<Text>();
            }

            if ( text != null )
            {
                // Seeds content from whatever the found Text already displays.
                content = text.text;
            }
        }

        void    Start()
        {
        }

        /// <summary>
        /// Layout runs first because UpdateComponentLayout restores text.text as it found it;
        /// UpdateContent then overwrites it with this frame's partial string. ExecuteInEditMode
        /// makes both run in the editor too.
        /// </summary>
        void    Update()
        {
            UpdateComponentLayout();
            UpdateContent();
        }

        [Space( 10 )]
        public Image background;
        public Text text;

        public AudioClip    audioClip;
        private float letterCount;
        GameObject  audioGO;
        AudioSource audioSource;
        /// <summary>
        /// Revealed length from the previous UpdateContent call, starting at 0. Its difference from
        /// the new length decides whether the clip plays.
        /// </summary>
        int     lastFixedLength;

        private void    UpdateContent()
        {
            // A missing or inactive Text shows nothing.
            if ( this.text == null || !text.isActiveAndEnabled )
            {
                return;
            }

            // True from a '<' through the next '>'. When rich text is on, those characters are
            // copied unchanged and do not count toward renderCount.
            bool tagIgnored = false;

            String fixedText = this.fixedContent;
            int fixedLength = (int)(fixedText.Length * this.shownPercent);
            
            // Sound follows only small steps. A change of up to 2 characters since the last frame
            // can play, while a jump such as 0 to 20 is silent.
            if ( this.audioClip != null && Mathf.Abs( fixedLength - lastFixedLength ) <= 2 )
            {
                if ( audioGO == null )
                {
                    // The child audio object is made once and reused. It sits at the bubble's
                    // position with a fully 3D blend.
                    audioGO = new GameObject( "Audio" );
                    audioGO.transform.parent = this.transform;
                    audioGO.transform.localPosition = Vector3.zero;

                    audioSource = audioGO.AddComponent<AudioSource>();
                    audioSource.volume = volume;
                    audioSource.spatialBlend = 1.0f;
                    audioSource.minDistance = 1f;
                    audioSource.clip = audioClip;
                }

                // Growing or shrinking text starts the clip only when it is not already playing,
                // so one play covers several characters; an unchanged length plays nothing.
                if ( fixedLength - lastFixedLength > 0 && !audioSource.isPlaying )
                {
                    audioSource.pitch = 1;
                    audioSource.Play();
                }
                else if ( fixedLength - lastFixedLength < 0 && !audioSource.isPlaying )
                {
                    audioSource.clip = audioClip;
                    audioSource.pitch = 1;
                    audioSource.Play();
                }
            }
            lastFixedLength = fixedLength;

            // With rich text off, content Hello and fixedLength 2 produce He followed by three
            // placeholder characters.
            StringBuilder sb = new StringBuilder( content.Length );
            int renderCount = 0;
            // Stops once renderCount reaches the tag-stripped length, but not inside or before a
            // tag, so closing tags after the last character are kept.
            for ( int i = 0; i < content.Length && ( renderCount < fixedText.Length || tagIgnored || content[i] == '<' ); ++i )
            {
                if ( content[i] == '<' )
                {
                    tagIgnored = true;
                }
                // With rich text off, tag characters fall through to the else branch and are
                // counted and hidden like any other character.
                if ( tagIgnored && this.text.supportRichText )
                {
                    sb.Append( content[i] );
                }
                else
                {
                    // Past the revealed count, spaces and newlines are kept so explicit breaks and
                    // word gaps stay in place, and other characters become a fixed placeholder.
                    if ( renderCount >= fixedLength )
                    {
                        // invisible
                        if ( content[i] == normalSpace )
                        {
                            sb.Append( normalSpace );
                        }
                        else if ( content[i] == '\n' )
                        {
                            sb.Append( content[i] );
                        }
                        else
                        {
                            sb.Append( "\u3000" );
                        }
                    }
                    else
                    {
                        sb.Append( content[i] );
                    }

                    ++renderCount;
                }
                if ( content[i] == '>' )
                {
                    tagIgnored = false;
                }
            }

            text.text = sb.ToString();
            text.fontSize = fontSize;

            CanvasRenderer[] comps = GetComponentsInChildren<CanvasRenderer>();
            for ( int i = 0; i < comps.Length; ++i )
            {
                comps[i].SetAlpha( alpha );
            }
        }

        /// <summary>
        /// Smallest of the three local scale axes, used to turn padding into local units.
        /// </summary>
        public float   scaleFactor
        {
            get
            {
                return Mathf.Min( new float[] { this.transform.localScale.x, this.transform.localScale.y, this.transform.localScale.z } );
            }
        }

        // https://forum.unity.com/threads/how-to-autosize-rect-size-based-on-text-width-in-new-ui-system.320694/#post-3296814
        // http://answers.unity3d.com/questions/954883/set-alignment-for-ugui-text-component.html
        /// <summary>
        /// Update appearance by content change.
        /// </summary>
        private void     UpdateComponentLayout()
        {
            // As in UpdateContent, a missing Text has nothing to lay out.
            if ( this.text == null )
            {
                return;
            }

            RectTransform panel = this.GetComponent<RectTransform>();

            Vector3 pos = panel.position;
            Canvas canvas = this.GetComponent<Canvas>();
            // World space is reapplied on every layout, so a Canvas mode set elsewhere is
            // overwritten.
            canvas.renderMode = RenderMode.WorldSpace;
            // Alignment picks the panel pivot, so the bubble grows away from the chosen corner or
            // edge. It also picks left-aligned text, upper for Top values and lower for Bottom
            // ones. An undefined value leaves both unchanged.
            switch ( alignment )
            {
                case Alignment.TopLeft:
                    panel.pivot = new Vector2( 0, 1 );
                    text.alignment = TextAnchor.UpperLeft;
                    break;
                case Alignment.TopMiddle:
                    panel.pivot = new Vector2( 0.5f, 1 );
                    text.alignment = TextAnchor.UpperLeft;
                    break;
                case Alignment.TopRight:
                    panel.pivot = new Vector2( 1, 1 );
                    text.alignment = TextAnchor.UpperLeft;
                    break;
                case Alignment.BottomLeft:
                    panel.pivot = new Vector2( 0, 0 );
                    text.alignment = TextAnchor.LowerLeft;
                    break;
                case Alignment.BottomMiddle:
                    panel.pivot = new Vector2( 0.5f, 0 );
                    text.alignment = TextAnchor.LowerLeft;
                    break;
                case Alignment.BottomRight:
                    panel.pivot = new Vector2( 1, 0 );
                    text.alignment = TextAnchor.LowerLeft;
                    break;

                default:
                    break;
            }

            // Stretches the Text over the whole panel so its rect is the area available for
            // wrapping.
            RectTransform textRT = text.GetComponent<RectTransform>();
            textRT.anchorMin = Vector2.zero;
            textRT.anchorMax = Vector2.one;
            textRT.offsetMin = Vector2.zero;
            textRT.offsetMax = Vector2.zero;
            textRT.pivot = Vector2.one * 0.5f;

            string str = text.text;
            // Measures with the full content rather than the partial string, so the background
            // fits the whole message throughout the reveal; the old string is put back at the end.
            text.text = content;

            // Width is capped at the text rect but height is not, and both ratios are fractions of
            // the text rect.
            Vector2 textSize = new Vector2( Mathf.Min( text.preferredWidth, textRT.rect.width ), text.preferredHeight );
            Vector2 textRatio = new Vector2( textSize.x / textRT.rect.width, textSize.y / textRT.rect.height );

            RectTransform imageRT = background.GetComponent<RectTransform>();
            imageRT.pivot = Vector2.one * 0.5f;

            // Places the background's lower-left anchor so that a textRatio-sized box sits on the
            // side the text is aligned to. A 200x100 rect with a 120x40 preferred size gives
            // textRatio 0.6,0.4, and UpperLeft yields anchors from 0,0.6 to 0.6,1.
            Vector2 ratio = Vector2.one * 0.5f;
            // Middle, Center and Right cases are reached only when the switch above left
            // text.alignment unchanged, since it sets only UpperLeft or LowerLeft.
            switch ( text.alignment )
            {
                case TextAnchor.LowerLeft:
                case TextAnchor.LowerCenter:
                case TextAnchor.LowerRight:
                    ratio.y = 0;
                    break;

                case TextAnchor.MiddleLeft:
                case TextAnchor.MiddleCenter:
                case TextAnchor.MiddleRight:
                    ratio.y = ( 1 - textRatio.y ) / 2;
                    break;

                case TextAnchor.UpperLeft:
                case TextAnchor.UpperCenter:
                case TextAnchor.UpperRight:
                    ratio.y = 1 - textRatio.y;
                    break;
                default:
                    break;
            }

            switch ( text.alignment )
            {
                case TextAnchor.LowerLeft:
                case TextAnchor.MiddleLeft:
                case TextAnchor.UpperLeft:
                    ratio.x = 0;
                    break;

                case TextAnchor.LowerCenter:
                case TextAnchor.MiddleCenter:
                case TextAnchor.UpperCenter:
                    ratio.x = ( 1 - textRatio.x ) / 2;
                    break;

                case TextAnchor.LowerRight:
                case TextAnchor.MiddleRight:
                case TextAnchor.UpperRight:
                    ratio.x = 1 - textRatio.x;
                    break;
                default:
                    break;
            }
            

            imageRT.anchorMin = ratio;
            imageRT.anchorMax = new Vector2( ratio.x + textRatio.x, ratio.y + textRatio.y );
            // Padding of 0.2 at a uniform scale of 0.01 gives offsets of 20 local units on each
            // side.
            imageRT.offsetMin = -Vector2.one * padding / scaleFactor;
            imageRT.offsetMax = Vector2.one * padding / scaleFactor;

            text.text = str;
        }
    }
}
