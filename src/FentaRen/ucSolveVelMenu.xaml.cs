/*
 * Runs a horizontal scrolling menu. Items added through addControl go into LayoutRoot inside
 * scrollViewer, and hovering an item scrolls just far enough to show the whole item. Two
 * System.Timers.Timer instances tick every 10 ms on a thread-pool thread. Each tick is posted to
 * the UI dispatcher, where it moves the offset by 3 units. A timer starts when the pointer enters
 * an arrow image or Left/Right is pressed. It stops when the pointer leaves, the key is released,
 * or the offset reaches that end. The m_bScrolling flags track whether each timer is running, and
 * the arrows brighten to opacity 1 near an edge that can still scroll.
 */
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Threading;
using MouseUtility;
using System.Windows.Input;

namespace FentaRen
{
    /// <summary>
    /// Interaction logic for ucSolveVelMenu.xaml
    /// </summary>
    public partial class ucSolveVelMenu : UserControl
    {
        #region button scroll param

        /// <summary>
        /// Timer period in milliseconds; with c_dScrollStep this is about 300 units per second if
        /// every tick is handled on time.
        /// </summary>
        private const double c_dScrollInterval = 10;
        private const double c_dScrollStep = 3;
        /// <summary>
        /// Created with the interval but not started; the constructor sets AutoReset so it keeps
        /// ticking until stopScrollLeft.
        /// </summary>
        private Timer m_timerScrollLeft = new Timer(c_dScrollInterval);
        private Timer m_timerScrollRight = new Timer(c_dScrollInterval);
        /// <summary>
        /// True between startScrollLeft and stopScrollLeft; callers check it to avoid restarting
        /// and to stop only an active scroll.
        /// </summary>
        private bool m_bScrollingLeft = false;
        private bool m_bScrollingRight = false;

        #endregion


        public ucSolveVelMenu()
        {
            InitializeComponent();

            m_timerScrollLeft.AutoReset = true;
            m_timerScrollLeft.Elapsed += new ElapsedEventHandler(m_timerScrollLeft_Elapsed);

            m_timerScrollRight.AutoReset = true;
            m_timerScrollRight.Elapsed += new ElapsedEventHandler(m_timerScrollRight_Elapsed);
        }

        #region ----- Event handlers -----
        /// <summary>
        /// Uses the item's left edge in scroll-viewer coordinates. Example: at x = -40 with offset
        /// 200, it scrolls to 160. At x = 300 with width 100 in a 350-wide viewer, the right edge
        /// is 400, so it scrolls 50 further.
        /// </summary>
        private void SEMenuItem_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.scrollViewer.CheckAccess())
            {
                Control control = (Control)sender;
                Point pointRelToScrollViwer = control.TranslatePoint(new Point(0, 0), this.scrollViewer);
                double x = pointRelToScrollViwer.X;
                double right = x + control.ActualWidth;
                if (x < 0)
                {
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + x);
                }
                else if (right > scrollViewer.ActualWidth)
                {
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + (right - scrollViewer.ActualWidth));
                }
            }
            else
                this.scrollViewer.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(SEMenuItem_MouseEnter), sender, e);
        }

        private void ucSEMenu_MouseMove(object sender, MouseEventArgs e)
        {
            // ScrollableWidth is the largest offset, so an offset below it means content remains
            // to the right.
            bool bCanScrollLeft = this.scrollViewer.HorizontalOffset > 0;
            bool bCanScrollRight = this.scrollViewer.HorizontalOffset < this.scrollViewer.ScrollableWidth;

            // Edge zones are the outer fifth of the control. With ActualWidth 500, x ≤ 100 lights
            // the left arrow and x ≥ 400 the right one.
            double x = MouseUtility.MouseUtilities.GetMousePosition(this).X;
            if (bCanScrollLeft && x <= this.ActualWidth / 5)
                this.imageLeftArrow.TriangleLeft.Opacity = 1;
            else
                this.imageLeftArrow.TriangleLeft.Opacity = 0.5;

            if (bCanScrollRight && x >= this.ActualWidth - this.ActualWidth / 5)
                this.imageRightArrow.TriangleRight.Opacity = 1;
            else
                this.imageRightArrow.TriangleRight.Opacity = 0.5;
        }

        private void imageLeftArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.CheckAccess())
            {
                if (!m_bScrollingLeft) startScrollLeft();
            }
            else
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(imageLeftArrow_MouseEnter), sender, e);
        }

        /// <summary>
        /// Elapsed is raised off the UI thread, so the first call fails CheckAccess and posts
        /// itself to the dispatcher, where the offset actually changes.
        /// </summary>
        private void m_timerScrollRight_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.scrollViewer.CheckAccess())
            {
                scrollViewer.ScrollToHorizontalOffset((scrollViewer.HorizontalOffset + c_dScrollStep));
            }
            else
                this.scrollViewer.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ElapsedEventHandler(m_timerScrollRight_Elapsed), sender, e);
        }

        private void m_timerScrollLeft_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (this.scrollViewer.CheckAccess())
            {
                scrollViewer.ScrollToHorizontalOffset((scrollViewer.HorizontalOffset - c_dScrollStep));
            }
            else
                this.scrollViewer.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ElapsedEventHandler(m_timerScrollLeft_Elapsed), sender, e);
        }

        private void imageRightArrow_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.scrollViewer.CheckAccess())
            {
                if (!m_bScrollingRight) startScrollRight();
            }
            else
                this.scrollViewer.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(imageRightArrow_MouseEnter), sender, e);
        }
        /// <summary>
        /// Sets the flag with the start so the guards in the mouse, key and scroll handlers see the
        /// timer as running.
        /// </summary>
        private void startScrollLeft()
        {
            m_timerScrollLeft.Start();
            m_bScrollingLeft = true;
        }

        private void startScrollRight()
        {
            m_timerScrollRight.Start();
            m_bScrollingRight = true;
        }

        private void imageLeftArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.scrollViewer.CheckAccess())
            {
                if (m_bScrollingLeft) stopScrollLeft();
            }
            else
                this.scrollViewer.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(imageLeftArrow_MouseLeave), sender, e);
        }

        private void imageRightArrow_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.scrollViewer.CheckAccess())
            {
                if (m_bScrollingRight) stopScrollRight();
            }
            else
                this.scrollViewer.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MouseEventHandler(imageRightArrow_MouseLeave), sender, e);
        }

        private void stopScrollLeft()
        {
            m_timerScrollLeft.Stop();
            m_bScrollingLeft = false;
        }

        private void stopScrollRight()
        {
            m_timerScrollRight.Stop();
            m_bScrollingRight = false;
        }

        /// <summary>
        /// At either end, dims that arrow and stops its timer so ticks don't keep pushing against
        /// the boundary.
        /// </summary>
        private void scrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.CheckAccess())
            {
                if (scrollViewer.HorizontalOffset <= 0)
                {
                    this.imageLeftArrow.TriangleLeft.Opacity = 0.5;
                    if (m_bScrollingLeft) stopScrollLeft();
                }
                if (scrollViewer.HorizontalOffset >= scrollViewer.ScrollableWidth)
                {
                    this.imageRightArrow.TriangleRight.Opacity = 0.5;
                    if (m_bScrollingRight) stopScrollRight();
                }
            }
            else
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ScrollChangedEventHandler(scrollViewer_ScrollChanged), sender, e);
        }

        #endregion

	/// <summary>
	/// The MouseEnter hook stays attached for the control's lifetime and gives each added item the
	/// scroll-into-view behaviour.
	/// </summary>
	public void addControl(Control control)
	{
	    this.LayoutRoot.Children.Add(control);
		control.MouseEnter += new System.Windows.Input.MouseEventHandler(this.SEMenuItem_MouseEnter);
	}

	/// <summary>
	/// Stops the opposite direction before starting this one, so only one timer runs. Key
	/// auto-repeat doesn't restart the timer because of the flag checks.
	/// </summary>
	private void scrollViewer_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Left)
            {
                if (m_bScrollingRight) stopScrollRight();
                if (!m_bScrollingLeft) startScrollLeft();
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                if (m_bScrollingLeft) stopScrollLeft();
                if (!m_bScrollingRight) startScrollRight();
            }
        }

        /// <summary>
        /// Stops without checking the flag; stopping an idle timer only clears the flag again.
        /// </summary>
        private void scrollViewer_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Left)
            {
                stopScrollLeft();
            }
            else if (e.Key == System.Windows.Input.Key.Right)
            {
                stopScrollRight();
            }
        }
    }
}
