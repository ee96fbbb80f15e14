/*
 * A Button that exposes whether a finger is currently on it through the bindable IsTouched flag,
 * plus an IsBlink flag that styles can bind to. Touch down turns on manipulation and sets
 * IsTouched; touch up and touch leave both clear it, so the flag drops whether the finger lifts or
 * slides off. Each override calls the base handler afterwards, so the normal Button touch handling
 * still runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolveRex.CustomControls
{
    /// <summary>
    /// プロパティ付きの強化ButtonController
    /// </summary>
    public class CustomButton : Button
    {

        #region Instance

        /// <summary>
        /// Dependency property with default false, so triggers and bindings can react to it; in
        /// this class only the touch overrides write it.
        /// </summary>
        public static readonly DependencyProperty IsTouchedProperty =
            DependencyProperty.Register(
            "IsTouched",
            typeof(bool),
            typeof(CustomButton),
            new PropertyMetadata(false));

        /// <summary>
        /// タッチされているか
        /// </summary>
        public bool IsTouched
        {
            get { return (bool)GetValue(IsTouchedProperty); }
            set { SetValue(IsTouchedProperty, value); }
        }


        /// <summary>
        /// Default false; nothing in this class reads or writes it, so it only holds whatever value
        /// is set from outside.
        /// </summary>
        public static readonly DependencyProperty IsBlinkProperty =
            DependencyProperty.Register(
            "IsBlink",
            typeof(bool),
            typeof(CustomButton),
            new PropertyMetadata(false));

        /// <summary>
        /// 点滅されるか
        /// </summary>
        public bool IsBlink
        {
            get { return (bool)GetValue(IsBlinkProperty); }
            set { SetValue(IsBlinkProperty, value); }
        }

        /// <summary>
        /// タッチ時のイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            // Manipulation is switched on at the first touch and is not switched off again by the
            // other overrides.
            this.IsManipulationEnabled = true;
            this.IsTouched = true;
            base.OnTouchDown(e);
        }

        /// <summary>
        /// タッチ解除時のイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchUp(TouchEventArgs e)
        {
            this.IsTouched = false;
            base.OnTouchUp(e);
        }

        /// <summary>
        /// Buttonから指が離れた時のイベント
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchLeave(TouchEventArgs e)
        {
            // Clearing the flag here as well keeps it from staying true when the finger slides off
            // the button before lifting.
            this.IsTouched = false;
            base.OnTouchLeave(e);
        }

        #endregion //Instance
    }
}
