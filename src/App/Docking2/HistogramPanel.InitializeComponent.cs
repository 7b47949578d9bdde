/*
 * Builds a docking panel with two dropdowns and three charts, each followed by a grid of labels.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Charting;
using WeifenLuo.WinFormsUI.Docking;
using z;

namespace App.Docking2
{
    public partial class HistogramPanel : DockContent
    {
        /// <summary>
        /// Layout stays suspended until every control is added, so nothing re-lays out mid-build.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HistogramPanel));
            this.RowOneValue = new System.Windows.Forms.Label();
            this.AltRowFourCaption = new System.Windows.Forms.Label();
            this.AltRowFourValue = new System.Windows.Forms.Label();
            this.RowTwoCaption = new System.Windows.Forms.Label();
            this.RowTwoValue = new System.Windows.Forms.Label();
            this.AltRowOneCaption = new System.Windows.Forms.Label();
            this.AltRowTwoCaption = new System.Windows.Forms.Label();
            this.AltRowThreeCaption = new System.Windows.Forms.Label();
            this.AltRowOneValue = new System.Windows.Forms.Label();
            this.AltRowTwoValue = new System.Windows.Forms.Label();
            this.AltRowThreeValue = new System.Windows.Forms.Label();
            this.RowThreeCaption = new System.Windows.Forms.Label();
            this.RowFourCaption = new System.Windows.Forms.Label();
            this.RowThreeValue = new System.Windows.Forms.Label();
            this.RowFourValue = new System.Windows.Forms.Label();
            this.headerLabel01 = new System.Windows.Forms.Label();
            this.categoryBox = new System.Windows.Forms.Label();
            this.endLabel = new System.Windows.Forms.Label();
            this.codeBox = new System.Windows.Forms.Label();
            this.firstPercentLabel = new System.Windows.Forms.Label();
            this.firstPanel = new System.Windows.Forms.Label();
            this.axisLabel = new System.Windows.Forms.Label();
            this.blueRowLabel = new System.Windows.Forms.Label();
            this.alphaRowLabel = new System.Windows.Forms.Label();
            this.approvalBox = new System.Windows.Forms.Label();
            this.checkBox = new System.Windows.Forms.Label();
            this.firstNameBox = new System.Windows.Forms.Label();
            this.eighthPanel = new System.Windows.Forms.Label();
            this.cursorLabel = new System.Windows.Forms.Label();
            this.blueMeanLabel = new System.Windows.Forms.Label();
            this.alphaMeanLabel = new System.Windows.Forms.Label();
            this.groupLabel = new System.Windows.Forms.Label();
            this.meanLabel = new System.Windows.Forms.Label();
            this.medianLabel = new System.Windows.Forms.Label();
            this.modeLabel = new System.Windows.Forms.Label();
            this.discountBox = new System.Windows.Forms.Label();
            this.deviationLabel = new System.Windows.Forms.Label();
            this.formatLabel = new System.Windows.Forms.Label();
            this.grandTotalBox = new System.Windows.Forms.Label();
            this.freightBox = new System.Windows.Forms.Label();
            this.insuranceBox = new System.Windows.Forms.Label();
            this.minimumLabel = new System.Windows.Forms.Label();
            this.batchLabel = new System.Windows.Forms.Label();
            this.countLabel = new System.Windows.Forms.Label();
            this.percentileLabel = new System.Windows.Forms.Label();
            this.captionLabel01 = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Label();
            this.OkButton = new System.Windows.Forms.Label();
            this.TitleLabel = new System.Windows.Forms.Label();
            this.BackButton = new System.Windows.Forms.Label();
            this.Header = new z.ChoiceBox();
            this.PrimaryButton = new z.ChoiceBox();
            this.channelSwatch = new Charting.SparkChart();
            this.autoHideCheckBox = new Charting.SparkChart();
            this.ValueSource = new Charting.SparkChart();
            base.SuspendLayout();
            // 
            // RowOneValue
            // 
            this.RowOneValue.Location = new System.Drawing.Point(58, 198);
            this.RowOneValue.Name = LookupString(177744);
            this.RowOneValue.Size = new System.Drawing.Size(45, 15);
            this.RowOneValue.TabIndex = 5;
            this.RowOneValue.Text = LookupString(177766);
            this.RowOneValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AltRowFourCaption
            // 
            this.AltRowFourCaption.Location = new System.Drawing.Point(149, 243);
            this.AltRowFourCaption.Name = LookupString(7730);
            this.AltRowFourCaption.Size = new System.Drawing.Size(48, 13);
            this.AltRowFourCaption.TabIndex = 6;
            this.AltRowFourCaption.Text = LookupString(177780);
            // 
            // AltRowFourValue
            // 
            this.AltRowFourValue.Location = new System.Drawing.Point(199, 243);
            this.AltRowFourValue.Name = LookupString(177798);
            this.AltRowFourValue.Size = new System.Drawing.Size(45, 15);
            this.AltRowFourValue.TabIndex = 7;
            this.AltRowFourValue.Text = LookupString(177766);
            this.AltRowFourValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RowTwoCaption
            // 
            this.RowTwoCaption.Location = new System.Drawing.Point(9, 213);
            this.RowTwoCaption.Name = LookupString(7882);
            this.RowTwoCaption.Size = new System.Drawing.Size(56, 15);
            this.RowTwoCaption.TabIndex = 8;
            this.RowTwoCaption.Text = LookupString(177824);
            // 
            // RowTwoValue
            // 
            this.RowTwoValue.Location = new System.Drawing.Point(58, 213);
            this.RowTwoValue.Name = LookupString(177842);
            this.RowTwoValue.Size = new System.Drawing.Size(45, 15);
            this.RowTwoValue.TabIndex = 9;
            this.RowTwoValue.Text = LookupString(177766);
            this.RowTwoValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AltRowOneCaption
            // 
            this.AltRowOneCaption.Location = new System.Drawing.Point(155, 198);
            this.AltRowOneCaption.Name = LookupString(7950);
            this.AltRowOneCaption.Size = new System.Drawing.Size(77, 15);
            this.AltRowOneCaption.TabIndex = 10;
            this.AltRowOneCaption.Text = LookupString(177868);
            // 
            // AltRowTwoCaption
            // 
            this.AltRowTwoCaption.Location = new System.Drawing.Point(155, 213);
            this.AltRowTwoCaption.Name = LookupString(8004);
            this.AltRowTwoCaption.Size = new System.Drawing.Size(77, 15);
            this.AltRowTwoCaption.TabIndex = 11;
            this.AltRowTwoCaption.Text = LookupString(177884);
            // 
            // AltRowThreeCaption
            // 
            this.AltRowThreeCaption.Location = new System.Drawing.Point(125, 228);
            this.AltRowThreeCaption.Name = LookupString(117804);
            this.AltRowThreeCaption.Size = new System.Drawing.Size(77, 15);
            this.AltRowThreeCaption.TabIndex = 12;
            this.AltRowThreeCaption.Text = LookupString(177900);
            // 
            // AltRowOneValue
            // 
            this.AltRowOneValue.Location = new System.Drawing.Point(199, 198);
            this.AltRowOneValue.Name = LookupString(177926);
            this.AltRowOneValue.Size = new System.Drawing.Size(60, 15);
            this.AltRowOneValue.TabIndex = 13;
            this.AltRowOneValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AltRowTwoValue
            // 
            this.AltRowTwoValue.Location = new System.Drawing.Point(199, 213);
            this.AltRowTwoValue.Name = LookupString(177950);
            this.AltRowTwoValue.Size = new System.Drawing.Size(60, 15);
            this.AltRowTwoValue.TabIndex = 14;
            this.AltRowTwoValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AltRowThreeValue
            // 
            this.AltRowThreeValue.Location = new System.Drawing.Point(199, 228);
            this.AltRowThreeValue.Name = LookupString(177974);
            this.AltRowThreeValue.Size = new System.Drawing.Size(60, 15);
            this.AltRowThreeValue.TabIndex = 15;
            this.AltRowThreeValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RowThreeCaption
            // 
            this.RowThreeCaption.Location = new System.Drawing.Point(26, 228);
            this.RowThreeCaption.Name = LookupString(170138);
            this.RowThreeCaption.Size = new System.Drawing.Size(36, 15);
            this.RowThreeCaption.TabIndex = 16;
            this.RowThreeCaption.Text = LookupString(178008);
            // 
            // RowFourCaption
            // 
            this.RowFourCaption.Location = new System.Drawing.Point(26, 243);
            this.RowFourCaption.Name = LookupString(169732);
            this.RowFourCaption.Size = new System.Drawing.Size(36, 15);
            this.RowFourCaption.TabIndex = 17;
            this.RowFourCaption.Text = LookupString(178020);
            // 
            // RowThreeValue
            // 
            this.RowThreeValue.Location = new System.Drawing.Point(58, 228);
            this.RowThreeValue.Name = LookupString(178032);
            this.RowThreeValue.Size = new System.Drawing.Size(45, 15);
            this.RowThreeValue.TabIndex = 18;
            this.RowThreeValue.Text = LookupString(177766);
            this.RowThreeValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // RowFourValue
            // 
            this.RowFourValue.Location = new System.Drawing.Point(58, 243);
            this.RowFourValue.Name = LookupString(178052);
            this.RowFourValue.Size = new System.Drawing.Size(45, 15);
            this.RowFourValue.TabIndex = 19;
            this.RowFourValue.Text = LookupString(177766);
            this.RowFourValue.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // headerLabel01
            // 
            this.headerLabel01.Location = new System.Drawing.Point(58, 463);
            this.headerLabel01.Name = LookupString(178072);
            this.headerLabel01.Size = new System.Drawing.Size(45, 15);
            this.headerLabel01.TabIndex = 37;
            this.headerLabel01.Text = LookupString(177766);
            this.headerLabel01.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // categoryBox
            // 
            this.categoryBox.Location = new System.Drawing.Point(58, 448);
            this.categoryBox.Name = LookupString(178094);
            this.categoryBox.Size = new System.Drawing.Size(45, 15);
            this.categoryBox.TabIndex = 36;
            this.categoryBox.Text = LookupString(177766);
            this.categoryBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // endLabel
            // 
            this.endLabel.Location = new System.Drawing.Point(26, 463);
            this.endLabel.Name = LookupString(178116);
            this.endLabel.Size = new System.Drawing.Size(36, 15);
            this.endLabel.TabIndex = 35;
            this.endLabel.Text = LookupString(178020);
            // 
            // codeBox
            // 
            this.codeBox.Location = new System.Drawing.Point(26, 448);
            this.codeBox.Name = LookupString(178138);
            this.codeBox.Size = new System.Drawing.Size(36, 15);
            this.codeBox.TabIndex = 34;
            this.codeBox.Text = LookupString(178008);
            // 
            // firstPercentLabel
            // 
            this.firstPercentLabel.Location = new System.Drawing.Point(199, 448);
            this.firstPercentLabel.Name = LookupString(178160);
            this.firstPercentLabel.Size = new System.Drawing.Size(60, 15);
            this.firstPercentLabel.TabIndex = 33;
            this.firstPercentLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // firstPanel
            // 
            this.firstPanel.Location = new System.Drawing.Point(199, 433);
            this.firstPanel.Name = LookupString(178178);
            this.firstPanel.Size = new System.Drawing.Size(60, 15);
            this.firstPanel.TabIndex = 32;
            this.firstPanel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // axisLabel
            // 
            this.axisLabel.Location = new System.Drawing.Point(199, 418);
            this.axisLabel.Name = LookupString(117678);
            this.axisLabel.Size = new System.Drawing.Size(60, 15);
            this.axisLabel.TabIndex = 31;
            this.axisLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // blueRowLabel
            // 
            this.blueRowLabel.Location = new System.Drawing.Point(125, 448);
            this.blueRowLabel.Name = LookupString(178196);
            this.blueRowLabel.Size = new System.Drawing.Size(77, 15);
            this.blueRowLabel.TabIndex = 30;
            this.blueRowLabel.Text = LookupString(177900);
            // 
            // alphaRowLabel
            // 
            this.alphaRowLabel.Location = new System.Drawing.Point(155, 433);
            this.alphaRowLabel.Name = LookupString(178214);
            this.alphaRowLabel.Size = new System.Drawing.Size(77, 15);
            this.alphaRowLabel.TabIndex = 29;
            this.alphaRowLabel.Text = LookupString(177884);
            // 
            // approvalBox
            // 
            this.approvalBox.Location = new System.Drawing.Point(155, 420);
            this.approvalBox.Name = LookupString(178232);
            this.approvalBox.Size = new System.Drawing.Size(77, 15);
            this.approvalBox.TabIndex = 28;
            this.approvalBox.Text = LookupString(177868);
            // 
            // checkBox
            // 
            this.checkBox.Location = new System.Drawing.Point(58, 433);
            this.checkBox.Name = LookupString(178250);
            this.checkBox.Size = new System.Drawing.Size(45, 15);
            this.checkBox.TabIndex = 27;
            this.checkBox.Text = LookupString(177766);
            this.checkBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // firstNameBox
            // 
            this.firstNameBox.Location = new System.Drawing.Point(8, 433);
            this.firstNameBox.Name = LookupString(178278);
            this.firstNameBox.Size = new System.Drawing.Size(56, 15);
            this.firstNameBox.TabIndex = 26;
            this.firstNameBox.Text = LookupString(177824);
            // 
            // eighthPanel
            // 
            this.eighthPanel.Location = new System.Drawing.Point(199, 463);
            this.eighthPanel.Name = LookupString(178306);
            this.eighthPanel.Size = new System.Drawing.Size(45, 15);
            this.eighthPanel.TabIndex = 25;
            this.eighthPanel.Text = LookupString(177766);
            this.eighthPanel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cursorLabel
            // 
            this.cursorLabel.Location = new System.Drawing.Point(149, 463);
            this.cursorLabel.Name = LookupString(178334);
            this.cursorLabel.Size = new System.Drawing.Size(48, 16);
            this.cursorLabel.TabIndex = 24;
            this.cursorLabel.Text = LookupString(177780);
            // 
            // blueMeanLabel
            // 
            this.blueMeanLabel.Location = new System.Drawing.Point(58, 418);
            this.blueMeanLabel.Name = LookupString(178356);
            this.blueMeanLabel.Size = new System.Drawing.Size(45, 15);
            this.blueMeanLabel.TabIndex = 23;
            this.blueMeanLabel.Text = LookupString(177766);
            this.blueMeanLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // alphaMeanLabel
            // 
            this.alphaMeanLabel.Location = new System.Drawing.Point(20, 418);
            this.alphaMeanLabel.Name = LookupString(178380);
            this.alphaMeanLabel.Size = new System.Drawing.Size(42, 15);
            this.alphaMeanLabel.TabIndex = 22;
            this.alphaMeanLabel.Text = LookupString(178404);
            // 
            // groupLabel
            // 
            this.groupLabel.Location = new System.Drawing.Point(59, 683);
            this.groupLabel.Name = LookupString(178418);
            this.groupLabel.Size = new System.Drawing.Size(45, 15);
            this.groupLabel.TabIndex = 54;
            this.groupLabel.Text = LookupString(177766);
            this.groupLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // meanLabel
            // 
            this.meanLabel.Location = new System.Drawing.Point(59, 668);
            this.meanLabel.Name = LookupString(178440);
            this.meanLabel.Size = new System.Drawing.Size(45, 15);
            this.meanLabel.TabIndex = 53;
            this.meanLabel.Text = LookupString(177766);
            this.meanLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // medianLabel
            // 
            this.medianLabel.Location = new System.Drawing.Point(26, 683);
            this.medianLabel.Name = LookupString(178462);
            this.medianLabel.Size = new System.Drawing.Size(36, 15);
            this.medianLabel.TabIndex = 52;
            this.medianLabel.Text = LookupString(178020);
            // 
            // modeLabel
            // 
            this.modeLabel.Location = new System.Drawing.Point(26, 668);
            this.modeLabel.Name = LookupString(178480);
            this.modeLabel.Size = new System.Drawing.Size(36, 15);
            this.modeLabel.TabIndex = 51;
            this.modeLabel.Text = LookupString(178008);
            // 
            // discountBox
            // 
            this.discountBox.Location = new System.Drawing.Point(199, 668);
            this.discountBox.Name = LookupString(178498);
            this.discountBox.Size = new System.Drawing.Size(60, 15);
            this.discountBox.TabIndex = 50;
            this.discountBox.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // deviationLabel
            // 
            this.deviationLabel.Location = new System.Drawing.Point(199, 653);
            this.deviationLabel.Name = LookupString(178516);
            this.deviationLabel.Size = new System.Drawing.Size(60, 15);
            this.deviationLabel.TabIndex = 49;
            this.deviationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // formatLabel
            // 
            this.formatLabel.Location = new System.Drawing.Point(199, 638);
            this.formatLabel.Name = LookupString(178534);
            this.formatLabel.Size = new System.Drawing.Size(60, 15);
            this.formatLabel.TabIndex = 48;
            this.formatLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grandTotalBox
            // 
            this.grandTotalBox.Location = new System.Drawing.Point(125, 668);
            this.grandTotalBox.Name = LookupString(178552);
            this.grandTotalBox.Size = new System.Drawing.Size(82, 15);
            this.grandTotalBox.TabIndex = 47;
            this.grandTotalBox.Text = LookupString(177900);
            // 
            // freightBox
            // 
            this.freightBox.Location = new System.Drawing.Point(155, 653);
            this.freightBox.Name = LookupString(178570);
            this.freightBox.Size = new System.Drawing.Size(82, 15);
            this.freightBox.TabIndex = 46;
            this.freightBox.Text = LookupString(177884);
            // 
            // insuranceBox
            // 
            this.insuranceBox.Location = new System.Drawing.Point(155, 638);
            this.insuranceBox.Name = LookupString(178588);
            this.insuranceBox.Size = new System.Drawing.Size(82, 15);
            this.insuranceBox.TabIndex = 45;
            this.insuranceBox.Text = LookupString(177868);
            // 
            // minimumLabel
            // 
            this.minimumLabel.Location = new System.Drawing.Point(59, 653);
            this.minimumLabel.Name = LookupString(178606);
            this.minimumLabel.Size = new System.Drawing.Size(45, 15);
            this.minimumLabel.TabIndex = 44;
            this.minimumLabel.Text = LookupString(177766);
            this.minimumLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // batchLabel
            // 
            this.batchLabel.Location = new System.Drawing.Point(8, 653);
            this.batchLabel.Name = LookupString(178634);
            this.batchLabel.Size = new System.Drawing.Size(56, 15);
            this.batchLabel.TabIndex = 43;
            this.batchLabel.Text = LookupString(177824);
            // 
            // countLabel
            // 
            this.countLabel.Location = new System.Drawing.Point(199, 683);
            this.countLabel.Name = LookupString(178652);
            this.countLabel.Size = new System.Drawing.Size(60, 15);
            this.countLabel.TabIndex = 42;
            this.countLabel.Text = LookupString(177766);
            this.countLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // percentileLabel
            // 
            this.percentileLabel.Location = new System.Drawing.Point(149, 683);
            this.percentileLabel.Name = LookupString(170940);
            this.percentileLabel.Size = new System.Drawing.Size(53, 15);
            this.percentileLabel.TabIndex = 41;
            this.percentileLabel.Text = LookupString(177780);
            // 
            // captionLabel01
            // 
            this.captionLabel01.Location = new System.Drawing.Point(20, 638);
            this.captionLabel01.Name = LookupString(170958);
            this.captionLabel01.Size = new System.Drawing.Size(45, 15);
            this.captionLabel01.TabIndex = 39;
            this.captionLabel01.Text = LookupString(178404);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(58, 638);
            this.cancelButton.Name = LookupString(7672);
            this.cancelButton.Size = new System.Drawing.Size(45, 15);
            this.cancelButton.TabIndex = 55;
            this.cancelButton.Text = LookupString(177766);
            this.cancelButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // OkButton
            // 
            this.OkButton.Location = new System.Drawing.Point(20, 198);
            this.OkButton.Name = LookupString(178680);
            this.OkButton.Size = new System.Drawing.Size(42, 15);
            this.OkButton.TabIndex = 69;
            this.OkButton.Text = LookupString(178404);
            // 
            // TitleLabel
            // 
            this.TitleLabel.Location = new System.Drawing.Point(5, 12);
            this.TitleLabel.Name = LookupString(7698);
            this.TitleLabel.Size = new System.Drawing.Size(60, 15);
            this.TitleLabel.TabIndex = 72;
            this.TitleLabel.Text = LookupString(178698);
            // 
            // BackButton
            // 
            this.BackButton.Location = new System.Drawing.Point(5, 36);
            this.BackButton.Name = LookupString(178712);
            this.BackButton.Size = new System.Drawing.Size(60, 15);
            this.BackButton.TabIndex = 75;
            this.BackButton.Text = LookupString(178730);
            // 
            // Header
            // 
            this.Header.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Header.FormattingEnabled = true;
            this.Header.Items.AddRange(new object[] { LookupString(175844), LookupString(157534), LookupString(175860) });
            this.Header.Location = new System.Drawing.Point(70, 33);
            this.Header.Name = LookupString(170694);
            this.Header.Size = new System.Drawing.Size(130, 20);
            this.Header.TabIndex = 74;
            this.Header.SelectedIndexChanged += new System.EventHandler(this.SyncActiveContent);
            // 
            // PrimaryButton
            // 
            this.PrimaryButton.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PrimaryButton.FormattingEnabled = true;
            this.PrimaryButton.Items.AddRange(new object[] { LookupString(136524), LookupString(176774), LookupString(176836) });
            this.PrimaryButton.Location = new System.Drawing.Point(70, 9);
            this.PrimaryButton.Name = LookupString(170588);
            this.PrimaryButton.Size = new System.Drawing.Size(130, 20);
            this.PrimaryButton.TabIndex = 70;
            this.PrimaryButton.SelectedIndexChanged += new System.EventHandler(this.UpdateButtonStates);
            // 
            // channelSwatch
            // 
            SetAutoSort(this.channelSwatch, true);
            this.channelSwatch.Location = new System.Drawing.Point(5, 478);
            this.channelSwatch.Name = LookupString(178748);
            this.channelSwatch.Size = new System.Drawing.Size(258, 150);
            this.channelSwatch.TabIndex = 38;
            AddEntry(this.channelSwatch, new Charting.SparkChart.ChartEventHandler(this.UpdateSecondSeries));
            RemoveEntry(this.channelSwatch, new Charting.SparkChart.ChartEventHandler(this.AccumulateSecondSeries));
            // 
            // autoHideCheckBox
            // 
            SetAutoSort(this.autoHideCheckBox, true);
            this.autoHideCheckBox.Location = new System.Drawing.Point(5, 258);
            this.autoHideCheckBox.Name = LookupString(178772);
            this.autoHideCheckBox.Size = new System.Drawing.Size(258, 150);
            this.autoHideCheckBox.TabIndex = 21;
            AddEntry(this.autoHideCheckBox, new Charting.SparkChart.ChartEventHandler(this.UpdateFirstSeries));
            RemoveEntry(this.autoHideCheckBox, new Charting.SparkChart.ChartEventHandler(this.AccumulateFirstSeries));
            // 
            // ValueSource
            // 
            SetAutoSort(this.ValueSource, true);
            this.ValueSource.Location = new System.Drawing.Point(5, 38);
            this.ValueSource.Name = LookupString(178796);
            this.ValueSource.Size = new System.Drawing.Size(258, 150);
            this.ValueSource.TabIndex = 0;
            AddEntry(this.ValueSource, new Charting.SparkChart.ChartEventHandler(this.FillRowValues));
            RemoveEntry(this.ValueSource, new Charting.SparkChart.ChartEventHandler(this.FillRangeValues));
            // 
            // HistogramPanel
            // 
            base.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            base.AutoScroll = false;
            base.AutoScrollMinSize = System.Drawing.Size.Empty;
            base.ClientSize = new System.Drawing.Size(266, 731);
            base.Controls.Add(this.Header);
            base.Controls.Add(this.BackButton);
            base.Controls.Add(this.RowOneValue);
            base.Controls.Add(this.PrimaryButton);
            base.Controls.Add(this.TitleLabel);
            base.Controls.Add(this.OkButton);
            base.Controls.Add(this.cancelButton);
            base.Controls.Add(this.groupLabel);
            base.Controls.Add(this.meanLabel);
            base.Controls.Add(this.medianLabel);
            base.Controls.Add(this.modeLabel);
            base.Controls.Add(this.discountBox);
            base.Controls.Add(this.deviationLabel);
            base.Controls.Add(this.formatLabel);
            base.Controls.Add(this.grandTotalBox);
            base.Controls.Add(this.freightBox);
            base.Controls.Add(this.insuranceBox);
            base.Controls.Add(this.minimumLabel);
            base.Controls.Add(this.batchLabel);
            base.Controls.Add(this.countLabel);
            base.Controls.Add(this.percentileLabel);
            base.Controls.Add(this.captionLabel01);
            base.Controls.Add(this.channelSwatch);
            base.Controls.Add(this.headerLabel01);
            base.Controls.Add(this.categoryBox);
            base.Controls.Add(this.endLabel);
            base.Controls.Add(this.codeBox);
            base.Controls.Add(this.firstPercentLabel);
            base.Controls.Add(this.firstPanel);
            base.Controls.Add(this.axisLabel);
            base.Controls.Add(this.blueRowLabel);
            base.Controls.Add(this.alphaRowLabel);
            base.Controls.Add(this.approvalBox);
            base.Controls.Add(this.checkBox);
            base.Controls.Add(this.firstNameBox);
            base.Controls.Add(this.eighthPanel);
            base.Controls.Add(this.cursorLabel);
            base.Controls.Add(this.blueMeanLabel);
            base.Controls.Add(this.alphaMeanLabel);
            base.Controls.Add(this.autoHideCheckBox);
            base.Controls.Add(this.RowFourValue);
            base.Controls.Add(this.RowThreeValue);
            base.Controls.Add(this.RowFourCaption);
            base.Controls.Add(this.RowThreeCaption);
            base.Controls.Add(this.AltRowThreeValue);
            base.Controls.Add(this.AltRowTwoValue);
            base.Controls.Add(this.AltRowOneValue);
            base.Controls.Add(this.AltRowThreeCaption);
            base.Controls.Add(this.AltRowTwoCaption);
            base.Controls.Add(this.AltRowOneCaption);
            base.Controls.Add(this.RowTwoValue);
            base.Controls.Add(this.RowTwoCaption);
            base.Controls.Add(this.AltRowFourValue);
            base.Controls.Add(this.AltRowFourCaption);
            base.Controls.Add(this.ValueSource);
            base.DockAreas = (WeifenLuo.WinFormsUI.Docking.DockAreas.Float | WeifenLuo.WinFormsUI.Docking.DockAreas.DockLeft | WeifenLuo.WinFormsUI.Docking.DockAreas.DockRight | WeifenLuo.WinFormsUI.Docking.DockAreas.DockTop | WeifenLuo.WinFormsUI.Docking.DockAreas.DockBottom);
            SetControlFont(this, GetThemeValue());
            base.HideOnClose = true;
            base.Icon = (System.Drawing.Icon)resources.GetObject(LookupString(171306));
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            this.Name = LookupString(178818);
            base.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.DockLeft;
            base.ShowInTaskbar = false;
            this.Text = LookupString(4540);
            base.Load += new System.EventHandler(this.RaiseSelectionChanged);
            base.ResumeLayout(false);
        }
    }
}
