/*
 * Computes an opacity for each of three genre levels (SuperSuper, Super and normal) as a
 * piecewise-linear function of Parent.Zoom and writes it to every genre item. SuperSuper genres
 * only fade out, while the other two fade in and then fade out. The ten zoom thresholds behind
 * this are also exposed as one separated text in FadeValues. The command CmdSetGenreFadeValues
 * parses that text back into the thresholds, logs the result and recomputes the opacities. Init
 * must supply the item list before ZoomChanged and ViewportPositionChanged have anything to
 * update, and every item in that list must be a MusicUniverseGenreItemData.
 */
using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace IxroVex
{
    public class MUGenreSectionDataModel : BindableObject
    {
        #region public member
        /// <summary>
        /// Editable text holding the ten thresholds. Editing it has no effect until the command
        /// parses it.
        /// </summary>
        private string _fadeValues;
        #endregion

        #region member


        /// <summary>
        /// Null until Init runs, and the update methods skip their loops while it is null.
        /// </summary>
        List<MusicUniverseBaseItem> _genreList;

        #endregion



        #region ctor

        /// <summary>
        /// Parent must already be non-null with a usable Zoom, because the constructor ends by
        /// calling UpdateTransparencyParams, which reads Parent.Zoom.
        /// </summary>
        public MUGenreSectionDataModel(MusicUniverseDataModel dm)
        {

            Parent = dm;

            SuperSuperGenre_FadeoutBegin = 15;
            SuperSuperGenre_FadeoutEnd = 22.5;

            SuperGenre_FadeinBegin = 6.0;
            SuperGenre_FadeinEnd = 9.0;

            SuperGenre_FadeoutBegin = 20.0;
            SuperGenre_FadeoutEnd = 150.0;

            NormalGenre_FadeinBegin = 6.0;
            NormalGenre_FadeinEnd = 9.0;

            NormalGenre_FadeoutBegin = 20.0;
            NormalGenre_FadeoutEnd = 150.0;

            // The text lists the thresholds in the same order that Action_UpdateGenreFadeValues
            // reads them back: SuperSuper out begin and end, Super in begin and end, Super out
            // begin and end, normal in begin and end, normal out begin and end. Each value has
            // three decimals.
            StringBuilder sb = new StringBuilder();

            sb.Append(string.Format("{0:F3}", SuperSuperGenre_FadeoutBegin));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", SuperSuperGenre_FadeoutEnd));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", SuperGenre_FadeinBegin));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", SuperGenre_FadeinEnd));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", SuperGenre_FadeoutBegin));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", SuperGenre_FadeoutEnd));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", NormalGenre_FadeinBegin));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", NormalGenre_FadeinEnd));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", NormalGenre_FadeoutBegin));
            sb.Append(MUSectionDataModel.ITEM_SEPARATOR);
            sb.Append(' ');
            sb.Append(string.Format("{0:F3}", NormalGenre_FadeoutEnd));

            FadeValues = sb.ToString();
            // GenreList is still null at this point, so this only sets the three opacity values.
            // No item is touched yet.
            UpdateTransparencyParams();
        }
        #endregion
        #region public prop


        private ICommand _cmdSetGenreFadeValues ;
        public ICommand CmdSetGenreFadeValues
        {
            get
            {
                return _cmdSetGenreFadeValues ?? (_cmdSetGenreFadeValues = new CommandHandler(() =>
                {
                    Action_UpdateGenreFadeValues();
                }, true));
            }
        }

        public double SuperSuperGenre_FadeoutBegin
        {
            get;
            set;
        }
        public double SuperSuperGenre_FadeoutEnd
        {
            get;
            set;
        }

        public double SuperGenre_FadeoutBegin
        {
            get;
            set;
        }
        public double SuperGenre_FadeoutEnd
        {
            get;
            set;
        }

        public double SuperGenre_FadeinBegin
        {
            get;
            set;
        }
        public double SuperGenre_FadeinEnd
        {
            get;
            set;
        }

        public double NormalGenre_FadeoutBegin
        {
            get;
            set;
        }
        public double NormalGenre_FadeoutEnd
        {
            get;
            set;
        }

        public double NormalGenre_FadeinBegin
        {
            get;
            set;
        }
        public double NormalGenre_FadeinEnd
        {
            get;
            set;
        }


        /// <summary>
        /// These hold the computed opacity values for each level: 1.0 when fully shown, 0.0 when
        /// hidden. UpdateGenreOpacity assigns them directly to item.Opacity.
        /// </summary>
        public double SuperSuperGenre_Transparency
        {
            get;
            set;
        }

        public double SuperGenre_Transparency
        {
            get;
            set;
        }

        public double NormalGenre_Transparency
        {
            get;
            set;
        }

        public string FadeValues
        {
            get { return _fadeValues; }
            set
            { 
                if ( value != _fadeValues)
                {
                    _fadeValues = value;
                    Notify("FadeValues");
                }
            }
        }


        public MusicUniverseDataModel Parent
        {
            get;
            private set;
        }

        public List<MusicUniverseBaseItem> GenreList
        {
            get { return _genreList; }
        }

        #endregion

        #region public funcs

        /// <summary>
        /// The text must split into exactly 10 parts. The parts are parsed in order and assigned
        /// one by one, and parsing stops at the first failure.
        /// </summary>
        private void Action_UpdateGenreFadeValues()
        {
            string  outError = "OK";
            NumberStyles styles = NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands;
            CultureInfo ciCurr = CultureInfo.CurrentCulture;

            string [] elements = FadeValues.Split(MUSectionDataModel.ITEM_SEPARATOR);

            double parsedVal = 0;
            // A wrong count changes no threshold and only logs the message.
            if (elements == null || elements.Count() != 10)
            {
                outError = "genre fade list != 10";
            }
            else if ( ! Double.TryParse(elements[0].Trim(' '), styles, ciCurr, out parsedVal))
            {
                outError = "parse genre fade value failed";
            }
            else
            {
                // Each threshold is assigned as soon as its part parses. A failure at a later part
                // therefore leaves the earlier thresholds updated and the rest unchanged. For
                // example, if the fifth part fails, the first four new values are kept.
                SuperSuperGenre_FadeoutBegin = parsedVal;

                if (!Double.TryParse(elements[1].Trim(' '), styles, ciCurr, out parsedVal))
                {
                    outError = "parse genre fade value failed";
                }
                else
                {
                    SuperSuperGenre_FadeoutEnd = parsedVal;

                    if (!Double.TryParse(elements[2].Trim(' '), styles, ciCurr, out parsedVal))
                    {
                        outError = "parse genre fade value failed";
                    }
                    else
                    {
                        SuperGenre_FadeinBegin = parsedVal;

                        if (!Double.TryParse(elements[3].Trim(' '), styles, ciCurr, out parsedVal))
                        {
                            outError = "parse genre fade value failed";
                        }
                        else
                        {
                            SuperGenre_FadeinEnd = parsedVal;

                            if (!Double.TryParse(elements[4].Trim(' '), styles, ciCurr, out parsedVal))
                            {
                                outError = "parse genre fade value failed";
                            }
                            else
                            {
                                SuperGenre_FadeoutBegin = parsedVal;

                                if (!Double.TryParse(elements[5].Trim(' '), styles, ciCurr, out parsedVal))
                                {
                                    outError = "parse genre fade value failed";
                                }
                                else
                                {
                                    SuperGenre_FadeoutEnd = parsedVal;

                                    if (!Double.TryParse(elements[6].Trim(' '), styles, ciCurr, out parsedVal))
                                    {
                                        outError = "parse genre fade value failed";
                                    }
                                    else
                                    {
                                        NormalGenre_FadeinBegin = parsedVal;

                                        if (!Double.TryParse(elements[7].Trim(' '), styles, ciCurr, out parsedVal))
                                        {
                                            outError = "parse genre fade value failed";
                                        }
                                        else
                                        {
                                            NormalGenre_FadeinEnd = parsedVal;

                                            if (!Double.TryParse(elements[8].Trim(' '), styles, ciCurr, out parsedVal))
                                            {
                                                outError = "parse genre fade value failed";
                                            }
                                            else
                                            {
                                                NormalGenre_FadeoutBegin = parsedVal;

                                                if (!Double.TryParse(elements[9].Trim(' '), styles, ciCurr, out parsedVal))
                                                {
                                                    outError = "parse genre fade value failed";
                                                }
                                                else
                                                {
                                                    NormalGenre_FadeoutEnd = parsedVal;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }


            // Logs "OK" or the error message, which the debug model only records while its log is
            // active. The opacities are then recomputed with whatever thresholds are now set.
            Parent.DebugDataModel.UpdateLog(outError);
            UpdateTransparencyParams();
        }




        /// <summary>
        /// Copies the list, so later changes to the caller's list do not affect it. A null source
        /// throws ArgumentNullException.
        /// </summary>
        public void Init(List<MusicUniverseBaseItem> source)
        {
            _genreList = new List<MusicUniverseBaseItem>(source);
        }

        /// <summary>
        /// Each item gets the new zoom before the opacities are recomputed and reassigned. The
        /// foreach casts every element to MusicUniverseGenreItemData and throws
        /// InvalidCastException on any other type.
        /// </summary>
        public void ZoomChanged()
        {
            if (GenreList != null)
            {
                foreach (MusicUniverseGenreItemData item in GenreList)
                {
                    item.ZoomFactor = Parent.Zoom;
                }
            }
            
            UpdateTransparencyParams();
        }

        public void ViewportSizeChanged()
        {
        }

        /// <summary>
        /// Only items with opacity above zero get their canvas position updated, which skips fully
        /// hidden genres.
        /// </summary>
        public void ViewportPositionChanged()
        {
            if (GenreList != null)
            {
                foreach (MusicUniverseGenreItemData item in GenreList)
                {
                    if (item.Opacity > 0)
                    {
                        item.UpdateCanvasSizeAndPosition();
                    }

                }
            }
        }

        #endregion

        #region private funcs

        /// <summary>
        /// Any level other than SuperSuper and Super receives the normal value.
        /// </summary>
        private void UpdateGenreOpacity()
        {
            if (GenreList != null)
            {
                foreach (MusicUniverseGenreItemData item in GenreList)
                {
                    if (item.GenreLevel == MusicUniverseGenreItemData.GenreLevelEnum.SuperSuper)
                    {
                        item.Opacity = SuperSuperGenre_Transparency;
                    }
                    else if (item.GenreLevel == MusicUniverseGenreItemData.GenreLevelEnum.Super)
                    {
                        item.Opacity = SuperGenre_Transparency;
                    }
                    else
                    {
                        item.Opacity = NormalGenre_Transparency;
                    }
                }
            }
        }


        /// <summary>
        /// Each level is handled by a chain of half-open zoom ranges, and the first range that
        /// matches sets the value. With the default thresholds at zoom 18, SuperSuper is in its
        /// fade-out range and gets (22.5-18)/(22.5-15) = 0.6, while Super and normal are between
        /// fade-in end 9 and fade-out begin 20, so both get 1.0. If a begin equals its end, that
        /// ramp's range is empty, so the division is never reached and the value jumps straight
        /// between 0 and 1.
        /// </summary>
        private void UpdateTransparencyParams()
        {
            // supersuper part
            if (Parent.Zoom < SuperSuperGenre_FadeoutBegin)
            {
                SuperSuperGenre_Transparency = 1.0;
            }
            else if (SuperSuperGenre_FadeoutBegin <= Parent.Zoom && Parent.Zoom < SuperSuperGenre_FadeoutEnd)
            {
                SuperSuperGenre_Transparency = (SuperSuperGenre_FadeoutEnd - Parent.Zoom) / (SuperSuperGenre_FadeoutEnd - SuperSuperGenre_FadeoutBegin);
            }
            else if (Parent.Zoom >= SuperSuperGenre_FadeoutEnd)
            {
                SuperSuperGenre_Transparency = 0.0;
            }

            // super part
            if (Parent.Zoom < SuperGenre_FadeinBegin)
            {
                SuperGenre_Transparency = 0.0;
            }
            else if (SuperGenre_FadeinBegin <= Parent.Zoom && Parent.Zoom < SuperGenre_FadeinEnd)
            {
                // A fade-in ramp rises from 0 at FadeinBegin toward 1 at FadeinEnd. With the
                // defaults at zoom 7.5 this gives (7.5-6)/(9-6) = 0.5.
                SuperGenre_Transparency = (Parent.Zoom - SuperGenre_FadeinBegin) / (SuperGenre_FadeinEnd - SuperGenre_FadeinBegin);
            }
            else if (SuperGenre_FadeinEnd <= Parent.Zoom && Parent.Zoom < SuperGenre_FadeoutBegin)
            {
                SuperGenre_Transparency = 1.0;
            }
            else if (SuperGenre_FadeoutBegin <= Parent.Zoom && Parent.Zoom < SuperGenre_FadeoutEnd)
            {
                // A fade-out ramp falls from 1 at FadeoutBegin toward 0 at FadeoutEnd. With the
                // defaults at zoom 85 this gives (150-85)/(150-20) = 0.5.
                SuperGenre_Transparency = (SuperGenre_FadeoutEnd - Parent.Zoom) / (SuperGenre_FadeoutEnd - SuperGenre_FadeoutBegin);
            }
            else if (Parent.Zoom >= SuperGenre_FadeoutEnd)
            {
                SuperGenre_Transparency = 0.0;
            }

            //normal part
            if (Parent.Zoom < NormalGenre_FadeinBegin)
            {
                NormalGenre_Transparency = 0.0;
            }
            else if (NormalGenre_FadeinBegin <= Parent.Zoom && Parent.Zoom < NormalGenre_FadeinEnd)
            {
                NormalGenre_Transparency = (Parent.Zoom - NormalGenre_FadeinBegin) / (NormalGenre_FadeinEnd - NormalGenre_FadeinBegin);
            }
            else if (NormalGenre_FadeinEnd <= Parent.Zoom && Parent.Zoom < NormalGenre_FadeoutBegin)
            {
                NormalGenre_Transparency = 1.0;
            }
            else if (NormalGenre_FadeoutBegin <= Parent.Zoom && Parent.Zoom < NormalGenre_FadeoutEnd)
            {
                NormalGenre_Transparency = (NormalGenre_FadeoutEnd - Parent.Zoom) / (NormalGenre_FadeoutEnd - NormalGenre_FadeoutBegin);
            }
            else if (Parent.Zoom >= NormalGenre_FadeoutEnd)
            {
                NormalGenre_Transparency = 0.0;
            }

            UpdateGenreOpacity();
        }

        #endregion
    }
}
