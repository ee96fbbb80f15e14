/*
 * A view model for one arrow drawn between two X positions at a fixed height on a graph, together
 * with a text label. The constructor and SetPoint take only X from the points they are given and
 * always use ArrowHight (80) for Y. SetPoint raises a change only for an end whose X differs from
 * its stored value, and ClearPoint moves both ends to X = 0 unless both are already there.
 */
using System;
using System.Linq.Expressions;
using SolveRex.ViewModel;
using OxyPlot;

namespace BelriNor.UserControls.RecievedWaveGraph
{
    public class ArrowGraphItem : ViewModelBase
    {
        /// <summary>
        /// 矢印の高さ
        /// </summary>
        const double ArrowHight = 80d;

        /// <summary>
        /// 矢印テキストの高さ
        /// </summary>
        const double ArrowTextHight = 88d;


        /// <summary>
        /// Incoming Y values are dropped: a start of (12.5, 300) is stored as (12.5, 80).
        /// </summary>
        public ArrowGraphItem(DataPoint startPoint, DataPoint endPoint)
        {
            StartPoint = new DataPoint(startPoint.X, ArrowHight);
            EndPoint = new DataPoint(endPoint.X, ArrowHight);

            OnPropertyChanged(() => StartPoint);
            OnPropertyChanged(() => EndPoint);
        }

        private string textContent = default(string);

        public DataPoint StartPoint { get; set; }

        public DataPoint EndPoint { get; set; }

        /// <summary>
        /// An auto property that raises no change notification, unlike TextContent.
        /// </summary>
        public DataPoint TextPoint { get; set; }

        public string TextContent
        {
            get { return textContent; }
            set {
                textContent = value;
                OnPropertyChanged(() => TextContent);
            }
        }

        /// <summary>
        /// Pointの設定
        /// </summary>
        /// <param name="startPoint">開始点</param>
        /// <param name="endPoint">終了点</param>
        /// <remarks>
        /// 終始点はそれぞれYに固定値が入っているため、X値のみ変更
        /// </remarks>
        public void SetPoint(DataPoint startPoint, DataPoint endPoint)
        {
            // Double.Epsilon is the smallest positive double, so any difference counts. Going from
            // X 10 to 10 leaves the start as it is, while 10.5 replaces it and notifies.
            if (Math.Abs(StartPoint.X - startPoint.X) > Double.Epsilon)
            {
                StartPoint = new DataPoint(startPoint.X, ArrowHight);
                OnPropertyChanged(() => StartPoint);
            }

            if (Math.Abs(EndPoint.X - endPoint.X) > Double.Epsilon)
            {
                EndPoint = new DataPoint(endPoint.X, ArrowHight);
                OnPropertyChanged(() => EndPoint);
            }
        }

        public void ClearPoint()
        {
            // Returns with no notification only when both X values are 0. Otherwise both ends are
            // reset and both raise a change, even if only one end had moved.
            if(Math.Abs(StartPoint.X) < Double.Epsilon)
            {
                if(Math.Abs(EndPoint.X) < Double.Epsilon)
                {
                    return;
                }
            }

            StartPoint = new DataPoint(0d, ArrowHight);
            EndPoint = new DataPoint(0d, ArrowHight);
            OnPropertyChanged(() => StartPoint);
            OnPropertyChanged(() => EndPoint);
        }
        
    }
}
