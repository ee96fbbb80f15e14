/*
 * Starts storyboards defined as application resources on a given element and returns them. Do maps
 * an animation type to a resource key, clones the storyboard and passes it to DoAnimation, which
 * attaches the optional completion handler, sets the target and begins it. DoMovement does the
 * same for the three slide types after overwriting the From value of the storyboard's first child
 * when it is a DoubleAnimation, and hands every other type to Do. None and any unmapped value are
 * logged as an error and return null without animating.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using AldaTia.Logs;

namespace SolveRex.Utilities.Helpers
{
    public static class AnimationHelper
    {
        /// <summary>
        /// アニメーションの種類
        /// </summary>
        public enum AnimationTypes
        {
            /// <summary>
            /// None has no case in Do, so it reaches the default branch, is logged as an error and
            /// yields null.
            /// </summary>
            None,
            FadeIn,
            FadeOut,
            FadeInOut,
            SplitIn,
            SplitOut,
            YAxisRotate,
            FadeInSizeStay,
            FadeOutSizeStay,
            ResetForFadeInAnimation,
            SlideIn,
            SlideOut,
            ResetForSlideOutAnimation
        }

        /// <summary>
        /// アニメーションを設定。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="onAnimationCompleted">アニメーション終了時に呼ばれる処理</param>
        /// <param name="type">適用アニメーション</param>
        public static Storyboard Do(UIElement target, EventHandler onAnimationCompleted, AnimationTypes type)
        {
            // Each case looks up the enum name plus "Animation" as the resource key, except the
            // two Reset entries, whose key is their own name; FindResource throws if the key is
            // not in the application resources.
            switch (type)
            {
                case AnimationTypes.FadeIn:
                    // The resource is cloned so each call gets its own storyboard; adding a target
                    // and a Completed handler to the shared resource itself would carry them into
                    // every later call.
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("FadeInAnimation")).Clone());
                case AnimationTypes.FadeOut:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("FadeOutAnimation")).Clone());
                case AnimationTypes.FadeInOut:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("FadeInOutAnimation")).Clone());
                case AnimationTypes.SplitIn:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("SplitInAnimation")).Clone());
                case AnimationTypes.SplitOut:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("SplitOutAnimation")).Clone());
                case AnimationTypes.YAxisRotate:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("YAxisRotateAnimation")).Clone());
                case AnimationTypes.FadeInSizeStay:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("FadeInSizeStayAnimation")).Clone());
                case AnimationTypes.FadeOutSizeStay:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("FadeOutSizeStayAnimation")).Clone());
                case AnimationTypes.ResetForFadeInAnimation:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("ResetForFadeInAnimation")).Clone());
                case AnimationTypes.SlideIn:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("SlideInAnimation")).Clone());
                case AnimationTypes.SlideOut:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("SlideOutAnimation")).Clone());
                case AnimationTypes.ResetForSlideOutAnimation:
                    return DoAnimation(target, onAnimationCompleted, ((Storyboard)Application.Current.FindResource("ResetForSlideOutAnimation")).Clone());
                default:
                    // Callers get null here and must check for it before using the result.
                    ConetLog.Print(LogLevels.Error, LogTypes.UserOp, "未実装のアニメーションが指定されました。");
                    return null;
            }
        }
        /// <summary>
        /// アニメーションを設定。(スライドイン、スライドアウト用開始位置パラメータ追加)
        /// </summary>
        /// <param name="target"></param>
        /// <param name="onAnimationCompleted">アニメーション終了時に呼ばれる処理</param>
        /// <param name="type">適用アニメーション</param>
        public static Storyboard DoMovement(UIElement target, EventHandler onAnimationCompleted, AnimationTypes type, double move)
        {
            // move becomes the starting value of the first child animation: SlideIn with move 300
            // starts at 300 and ends at whatever To the resource defines. A first child that is
            // not a DoubleAnimation keeps its own From and move is ignored; the storyboard needs
            // at least one child.
            switch (type)
            {
                case AnimationTypes.SlideIn:
                    Storyboard storyboard1 = ((Storyboard)Application.Current.FindResource("SlideInAnimation")).Clone();
                    if (storyboard1.Children[0] is DoubleAnimation daslidein)
                    {
                        daslidein.From = move;
                    }
                    return DoAnimation(target, onAnimationCompleted, storyboard1);
                case AnimationTypes.SlideOut:
                    Storyboard storyboard2 = ((Storyboard)Application.Current.FindResource("SlideOutAnimation")).Clone();
                    if (storyboard2.Children[0] is DoubleAnimation daslideout)
                    {
                        daslideout.From = move;
                    }
                    return DoAnimation(target, onAnimationCompleted, storyboard2);
                case AnimationTypes.ResetForSlideOutAnimation:
                    Storyboard storyboard3 = ((Storyboard)Application.Current.FindResource("ResetForSlideOutAnimation")).Clone();
                    if (storyboard3.Children[0] is DoubleAnimation daslideout2)
                    {
                        daslideout2.From = move;
                    }
                    return DoAnimation(target, onAnimationCompleted, storyboard3);
                default:
                    // Every other type ignores move and goes through Do, including None, which
                    // returns null.
                    return Do(target, onAnimationCompleted, type);
            }
        }

        /// <summary>
        /// アニメーションを実行。
        /// </summary>
        /// <param name="target"></param>
        /// <param name="onAnimationCompleted"></param>
        /// <param name="storyboard"></param>
        private static Storyboard DoAnimation(UIElement target, EventHandler onAnimationCompleted, Storyboard storyboard)
        {
            // The handler is added to the clone, so it fires for this run only and is not carried
            // into later calls.
            if (onAnimationCompleted != null)
            {
                // イベント登録
                storyboard.Completed += onAnimationCompleted;
            }

            // アニメーションを適用
            Storyboard.SetTarget(storyboard, target);
            // Child animations that have no target of their own inherit the element set on the
            // storyboard just above.
            storyboard.Begin();

            // Returned so the caller can stop, pause or seek this particular run.
            return storyboard;
        }
    }
}
