/*
 * Splits a long Text into a bindable list of string blocks so a template can show them as separate
 * items. Changes to Text, BlockSize or BlockBreaker all rerun the static UpdateLayout. It cuts the
 * text at each BlockBreaker and joins neighbouring pieces while they stay under BlockSize.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Galrinia.Controls
{
    public partial class MassTextBlock : UserControl
    {
        public ObservableCollection<string> TextBlocks
        {
            get;
            private set;
        }

        /// <summary>
        /// The String.Empty default raises no change callback, so TextBlocks stays empty until Text
        /// is set.
        /// </summary>
        public static DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(String), typeof(MassTextBlock), new PropertyMetadata(String.Empty, OnTextPropertyChanged));

        public static DependencyProperty BlockSizeProperty =
            DependencyProperty.Register("BlockSize", typeof(int), typeof(MassTextBlock), new PropertyMetadata(512, OnBlockSizePropertyChanged));

        /// <summary>
        /// The default LF breaker leaves a trailing CR on each piece of CRLF text unless
        /// BreakByCRLF is set.
        /// </summary>
        public static DependencyProperty BlockBreakerProperty =
            DependencyProperty.Register("BlockBreaker", typeof(String), typeof(MassTextBlock), new PropertyMetadata(BreakByLF, OnBlockBreakerPropertyChanged));

        public static String BreakByCR
        {
            get { return "\r"; }
        }

        public static String BreakByLF
        {
            get { return "\n"; }
        }

        public static String BreakByCRLF
        {
            get { return "\r\n"; }
        }

        /// <summary>
        /// A null Text skips the rebuild, so the old blocks stay shown; so do BlockSize and
        /// BlockBreaker changes while Text is null.
        /// </summary>
        private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MassTextBlock self = sender as MassTextBlock;
            String newValue = args.NewValue as String;
            if (self != null && newValue != null)
            {
                UpdateLayout(self, newValue);
            }
        }

        private static void OnBlockSizePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MassTextBlock self = sender as MassTextBlock;
            if (self != null && self.Text != null)
            {
                UpdateLayout(self, self.Text);
            }
        }

        private static void OnBlockBreakerPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            MassTextBlock self = sender as MassTextBlock;
            if (self != null && self.Text != null)
            {
                UpdateLayout(self, self.Text);
            }
        }

        /// <summary>
        /// Rebuilds TextBlocks from scratch, and the breakers themselves are dropped when pieces
        /// are joined. Text "ab\ncd\nef" with an LF breaker first gives "ab", then "abcd" since 2+2
        /// is under 512. The text after the last breaker, when not empty, is added as a new block,
        /// so the result is "abcd" and "ef".
        /// </summary>
        private static void UpdateLayout(MassTextBlock source, String value)
        {
            source.TextBlocks.Clear();

            int blockSize = source.BlockSize;
            int blockPos = 0;
            String breaker = source.BlockBreaker;

            // An empty or null breaker breaks nothing, so the whole text is one block.
            int blockBreakPos = String.IsNullOrEmpty(breaker) ? -1 : value.IndexOf(breaker, blockPos);

            while (blockBreakPos >= 0)
            {
                String block = value.Substring(blockPos, blockBreakPos - blockPos);
                // A piece joins the previous block only while the sum is strictly under BlockSize,
                // so with BlockSize 4 "ab" and "cd" stay separate. A single piece longer than
                // BlockSize still becomes one block.
                if (source.TextBlocks.Count != 0 &&
                        source.TextBlocks[source.TextBlocks.Count - 1].Length + (blockBreakPos - blockPos) < blockSize)
                {
                    source.TextBlocks[source.TextBlocks.Count - 1] += block;
                }
                else
                {
                    source.TextBlocks.Add(block);
                }
                blockPos = blockBreakPos + breaker.Length;
                blockBreakPos = value.IndexOf(breaker, blockPos);
            }
            // A trailing breaker leaves nothing here, so "ab\n" gives just "ab", and empty Text
            // gives no blocks.
            if (blockPos < value.Length)
            {
                source.TextBlocks.Add(value.Substring(blockPos));
            }
        }

        public String Text
        {
            get { return (String)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int BlockSize
        {
            get { return (int)GetValue(BlockSizeProperty); }
            set { SetValue(BlockSizeProperty, value); }
        }

        public String BlockBreaker
        {
            get { return (String)GetValue(BlockBreakerProperty); }
            set { SetValue(BlockBreakerProperty, value); }
        }

        public MassTextBlock()
        {
            // Created before InitializeComponent so a Text set from XAML during initialization
            // finds the collection ready.
            this.TextBlocks = new ObservableCollection<string>();
            InitializeComponent();
        }
    }
}
