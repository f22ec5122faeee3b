/*
 * Edits one transit step of a job parameter set through toggles, combo boxes and text boxes, and
 * tracks which shown values differ from the values the step was loaded with. A caller first passes
 * the job and a 0-based step index to PopulateData, then fills the controls from the stored step
 * with UpdateParam. After that, the change handlers recolor edited inputs yellow (white when they
 * match again), recompute which inputs are enabled, and raise PopulateGraphEvent so a listener can
 * redraw the speed graph. Three flag bytes of the step are read as eight-digit binary strings, so
 * each fixed string position stands for one fixed bit. CheckModified, VerifyInputData,
 * GetSaveQueries, GetExportData, GetSpeedData and GetStepStrategyData read their values from the
 * controls, not from the stored step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Windows.Foundation;
using Windows.Foundation.Collections;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

using ECToolSetup.Codes;
using ECToolLibrary;

namespace ECToolSetup.Pages
{
    //
    // TransitStepParametersPage
    //
    public partial class TransitStepParametersPage : Grid
    {
        // デリゲート
        public delegate void    PopulateGraphEventHandler();
        /// <summary>
        /// Receivers get the 0-based index held in m_iStepIndex, not the 1-based number shown in
        /// the title, together with the step toggle's current on state.
        /// </summary>
        public delegate void    IsEnabledChangedEventHandler( int IN_iStepIndex, bool IN_bEnabled );

        // イベントハンドラ
        public event PopulateGraphEventHandler  PopulateGraphEvent;
        /// <summary>
        /// Raised only through CallIsEnabledChangedEvent, which UpdateParam and the step toggle's
        /// Toggled handler call; when nothing is subscribed the raise is skipped.
        /// </summary>
        public event IsEnabledChangedEventHandler   IsEnabledChanged;

        // 内部変数
        private ECToolJobParameter              m_pJobParam;
        /// <summary>
        /// The stored parameters of this step, used as the reference for every yellow/white
        /// comparison and for CheckModified. It is null until PopulateData runs, and most methods
        /// and handlers dereference it, so PopulateData has to be called before them.
        /// </summary>
        private JobParameter_Transit            m_pTransitParam;
        /// <summary>
        /// Zero-based. The title, the SQL column suffix, the export column names and the
        /// VerifyInputData messages all use this value plus one, so index 0 appears everywhere as
        /// step 1.
        /// </summary>
        private int                             m_iStepIndex;
        /// <summary>
        /// Shared instance from MultiLanguageSupporter.GetInstance. Its page dictionary and current
        /// language index supply the step title in PopulateData and GetSpeedData.
        /// </summary>
        private MultiLanguageSupporter          m_hMultiLanguage;

        //
        // TransitStepParametersPage
        //
        public TransitStepParametersPage()
        {
            // 多言語対応クラス
            m_hMultiLanguage = MultiLanguageSupporter.GetInstance();

            // コンポーネント初期化
            InitializeComponent();

            // イベント登録
            tbx_Ts1_soft_star_time.LostFocus += tbx_Ts1_soft_star_time_LostFocus;
            // Only the LostFocus range checks are attached in code. Each of the thirteen numeric
            // text boxes gets its own handler, which passes the box as sender to a CommonUtil
            // range check.
            tbx_Ts1_drctn_spd.LostFocus += tbx_Ts1_drctn_spd_LostFocus;
            tbx_Ts1_start_trq.LostFocus += tbx_Ts1_start_trq_LostFocus;
            tbx_Ts1_cmplt_cnd_trq_thshd.LostFocus += tbx_Ts1_cmplt_cnd_trq_thshd_LostFocus;
            tbx_Ts1_cmplt_cnd_rtt_thshd.LostFocus += tbx_Ts1_cmplt_cnd_rtt_thshd_LostFocus;
            tbx_Ts1_cmplt_cnd_time_thshd.LostFocus += tbx_Ts1_cmplt_cnd_time_thshd_LostFocus;
            tbx_Ts1_trq_low_thshd.LostFocus += tbx_Ts1_trq_low_thshd_LostFocus;
            tbx_Ts1_trq_upp_thshd.LostFocus += tbx_Ts1_trq_upp_thshd_LostFocus;
            tbx_Ts1_agl_low_thshd.LostFocus += tbx_Ts1_agl_low_thshd_LostFocus;
            tbx_Ts1_agl_upp_thshd.LostFocus += tbx_Ts1_agl_upp_thshd_LostFocus;
            tbx_Ts1_time_low_thshd.LostFocus += tbx_Ts1_time_low_thshd_LostFocus;
            tbx_Ts1_time_upp_thshd.LostFocus += tbx_Ts1_time_upp_thshd_LostFocus;
            tbx_Ts1_wait_time.LostFocus += tbx_Ts1_wait_time_LostFocus;

            // おまじない
            m_hMultiLanguage.ApplyLangData_Page( this.ToString().Split( '.' )[2], this );

            // コントロール初期化
            InitControls();

            // 速度プロファイル生成が稼働のため、いったん非活性にしておく
            tblk_Ts1_slwdwn_ctrl.Visibility = Visibility.Collapsed;
            // The slowdown toggle and the start-torque label, box and unit are collapsed but still
            // read by CheckModified, UpdateParam, GetSaveQueries and GetExportData, so they still
            // count in change detection, saving and export. InitControls runs in this constructor
            // before PopulateData, so its enabled states start from the initial control values,
            // and its PopulateGraph call finds no subscriber yet.
            tgl_Ts1_slwdwn_ctrl.Visibility = Visibility.Collapsed;
            tblk_Ts1_start_trq.Visibility = Visibility.Collapsed;
            tbx_Ts1_start_trq.Visibility = Visibility.Collapsed;
            tblk_Ts1_start_trq_unt.Visibility = Visibility.Collapsed;
        }

        //
        // PopulateData( IN_pTransitParam, IN_iStepIndex )
        // 指定Transitパラメタを表示する
        //
        public void PopulateData( ECToolJobParameter IN_pTransitParam, int IN_iStepIndex )
        {
            // dic holds this page's text entries by id. Entry "0000", indexed by the current
            // language, is the step title.
            var dic = m_hMultiLanguage.m_dicPages["TransitStepParametersPage"];

            // 表示データを保存
            // IN_iStepIndexは0～NUMBER_OF_TRANSIT_STEPS-1 （内部データ保持用）
            m_pJobParam = IN_pTransitParam;
            // The job is kept as well as the step because GetSaveQueries later reads
            // m_pJobParam.JobID for the WHERE clause.
            m_iStepIndex = IN_iStepIndex;
            // Selects this step's parameters from the job's transit array by the 0-based index. An
            // index outside the array throws here, before any control is touched.
            m_pTransitParam = m_pJobParam.m_arrTransit[m_iStepIndex];

            // タイトル
            tblk_Ts1_stp_ctrl.Text = dic["0000"][m_hMultiLanguage.m_iCurrentLanguage];
            // When the language index is 9, the step number goes before the title text; otherwise
            // it goes after it. For m_iStepIndex 2, the number written is 3. GetSpeedData builds
            // its label the same way.
            if( m_hMultiLanguage.m_iCurrentLanguage == 9 ) {
                tblk_Ts1_stp_ctrl.Text = ( m_iStepIndex + 1 ).ToString() + tblk_Ts1_stp_ctrl.Text;
            } else {
                tblk_Ts1_stp_ctrl.Text = tblk_Ts1_stp_ctrl.Text + ( m_iStepIndex + 1 ).ToString();
            }

            // Step1だけはEnabled固定
            if( m_iStepIndex == 0 ) {
                // The first step cannot be switched off, because its toggle is forced on and
                // hidden. m_pTransitParam is not changed, so if the stored flag is off,
                // CheckModified sees a difference in the enable state.
                tgl_Ts1_stp_ctrl.IsOn = true;
                tgl_Ts1_stp_ctrl.Visibility = Visibility.Collapsed;
            }
        }

        //
        // CheckModified()
        // 表示されているパラメータと読み込んだパラメータが同じであることを確認する
        //
        public bool CheckModified()
        {
            // Transitパラメータ
            int     iModified = 1;

            // iModified starts at 1 and is multiplied by 1 or 0 for each comparison, so it stays 1
            // only when every control matches the stored step. A single mismatch makes the method
            // return false. Text boxes are compared as strings against the stored value's
            // ToString(), so typing "10.0" where the stored text is "10" counts as a difference.
            iModified *= ( tgl_Ts1_stp_ctrl.IsOn == m_pTransitParam.m_bEnabled ) ? 1 : 0;       // 機能使用の設定

            // The motor control flags become an eight-character binary string, most significant
            // bit first. Position 7 is bit 0, 6 is bit 1, 5 is bit 2, 4 is bit 3 and 3 is bit 4.
            // Example: flags 5 give "00000101", so position 5 is '1' (soft start on), position 7
            // is '1' (direction index 1) and position 6 is '0'.
            string  szMotControlBits = Convert.ToString( m_pTransitParam.m_uMotorControlFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            // One binary digit goes through Convert.ToByte and then Convert.ToBoolean, so "1"
            // compares equal to an on toggle and "0" to an off one.
            iModified *= ( tgl_Ts1_soft_start.IsOn == Convert.ToBoolean(Convert.ToByte( szMotControlBits.Substring( 5, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_soft_star_time.Text == m_pTransitParam.m_uTransit_Soft_Start_Time.ToString() ) ? 1 : 0;
            // Bit 0 read in base 2 is 0 or 1, compared directly with the direction combo's index.
            iModified *= ( cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex == Convert.ToInt32( szMotControlBits.Substring( 7, 1 ), 2 ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_drctn_spd.Text == m_pTransitParam.m_uTransit_Speed.ToString() ) ? 1 : 0;
            // Bit 4 is compared with the collapsed slowdown toggle, so this hidden state still
            // affects the result.
            iModified *= ( tgl_Ts1_slwdwn_ctrl.IsOn == Convert.ToBoolean(Convert.ToByte( szMotControlBits.Substring( 3, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_start_trq.Text == m_pTransitParam.m_uTransit_Slowdown_Start_Trq.ToString() ) ? 1 : 0;

            // Positions 6–7 (bits 1 and 0) read together give the completion condition index 0–3.
            // Positions 4–5 (bits 3 and 2) give the wait condition index further down. Example:
            // flags 6 give "00000110", so the completion index is "10" = 2 and the wait index is
            // "01" = 1.
            string  szStepCompBits = Convert.ToString( m_pTransitParam.m_uStepCompleteConditionsFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            iModified *= ( cmbbx_Ts1_cmplt_cnd.SelectedIndex == Convert.ToInt32( szStepCompBits.Substring( 6, 2 ), 2 ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_cmplt_cnd_trq_thshd.Text == m_pTransitParam.m_uTransit_Torque_Threshold.ToString() ) ? 1 : 0;
            iModified *= ( tbx_Ts1_cmplt_cnd_rtt_thshd.Text == m_pTransitParam.m_uTransit_Angle_Threshold.ToString() ) ? 1 : 0;
            iModified *= ( tbx_Ts1_cmplt_cnd_time_thshd.Text == m_pTransitParam.m_uTransit_Time_Threshold.ToString() ) ? 1 : 0;

            // Each of the six error-bound toggles owns one bit, from torque lower at position 7
            // (bit 0) up to time upper at position 2 (bit 5).
            string  szErrCondBits = Convert.ToString( m_pTransitParam.m_uStepErrorConditionsFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            iModified *= (tgl_Ts1_trq_low_thshd.IsOn == Convert.ToBoolean(Convert.ToByte( szErrCondBits.Substring( 7, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_trq_low_thshd.Text == m_pTransitParam.m_uTransit_Torque_Lower_Err_Val.ToString() ) ? 1 : 0;
            iModified *= (tgl_Ts1_trq_upp_thshd.IsOn == Convert.ToBoolean(Convert.ToByte( szErrCondBits.Substring( 6, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_trq_upp_thshd.Text == m_pTransitParam.m_uTransit_Torque_Upper_Err_Val.ToString() ) ? 1 : 0;
            iModified *= (tgl_Ts1_agl_low_thshd.IsOn == Convert.ToBoolean(Convert.ToByte( szErrCondBits.Substring( 5, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_agl_low_thshd.Text == m_pTransitParam.m_uTransit_Angle_Lower_Err_Val.ToString() ) ? 1 : 0;
            iModified *= (tgl_Ts1_agl_upp_thshd.IsOn == Convert.ToBoolean(Convert.ToByte( szErrCondBits.Substring( 4, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_agl_upp_thshd.Text == m_pTransitParam.m_uTransit_Angle_Upper_Err_Val.ToString() ) ? 1 : 0;
            iModified *= (tgl_Ts1_time_low_thshd.IsOn == Convert.ToBoolean(Convert.ToByte( szErrCondBits.Substring( 3, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_time_low_thshd.Text == m_pTransitParam.m_uTransit_Time_Lower_Err_Val.ToString() ) ? 1 : 0;
            iModified *= (tgl_Ts1_time_upp_thshd.IsOn == Convert.ToBoolean(Convert.ToByte( szErrCondBits.Substring( 2, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_time_upp_thshd.Text == m_pTransitParam.m_uTransit_Time_Upper_Err_Val.ToString() ) ? 1 : 0;

            // Step switching uses bit 1 and the wait-after-completion toggle uses bit 3 of the
            // same motor flags byte that holds direction, soft start and slowdown.
            iModified *= ( cmbbx_Ts1_stp_swtch_mthd.SelectedIndex == Convert.ToInt32( szMotControlBits.Substring( 6, 1 ), 2 ) ) ? 1 : 0;
            iModified *= (tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn == Convert.ToBoolean(Convert.ToByte( szMotControlBits.Substring( 4, 1 ) ) ) ) ? 1 : 0;
            iModified *= ( cmbbx_Ts1_wait_cnd.SelectedIndex == Convert.ToInt32( szStepCompBits.Substring( 4, 2 ), 2 ) ) ? 1 : 0;
            iModified *= ( tbx_Ts1_wait_time.Text == m_pTransitParam.m_uTransit_Wait_Time.ToString() ) ? 1 : 0;

            // true means nothing shown differs from the stored step.
            return ( iModified == 1 );
        }

        //
        // UpdateParam()
        // 画面上のデータをメモリに転送する
        //
        public bool UpdateParam()
        {
            // Enabled
            if( tgl_Ts1_stp_ctrl.IsOn == m_pTransitParam.m_bEnabled ) {
                // This branch runs when the step toggle already matches the stored enabled flag.
                // Listeners are told the current state, and the four inputs that have no toggle of
                // their own lose any yellow mark. In the other branch the toggle is set back to
                // the stored flag instead.
                CallIsEnabledChangedEvent( tgl_Ts1_stp_ctrl.IsOn );
                cmbbx_Ts1_mtr_drctn_rttn.Background = new SolidColorBrush( Windows.UI.Colors.White );
                tbx_Ts1_drctn_spd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                cmbbx_Ts1_cmplt_cnd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                cmbbx_Ts1_stp_swtch_mthd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            } else {
                // Page単位ではGraphを変更するとまずいので、JobOperationPage側で更新する
                tgl_Ts1_stp_ctrl.IsOn = m_pTransitParam.m_bEnabled;
            }

            // The three flag bytes are decoded once, with the same eight-digit layout
            // CheckModified uses, and every control below is loaded from them and from the stored
            // step. Values flow from memory to the screen here.
            string  szMotControlBits = Convert.ToString( m_pTransitParam.m_uMotorControlFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            string  szStepCompBits = Convert.ToString( m_pTransitParam.m_uStepCompleteConditionsFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            string  szErrCondBits = Convert.ToString( m_pTransitParam.m_uStepErrorConditionsFlags, 2 ).PadLeft( 8, '0' ); // 2進数

            // 軟入有効/無効
            if( szMotControlBits.Substring( 5, 1 ) == "0" ) {
                tgl_Ts1_soft_start.IsOn = false;
            } else {
                tgl_Ts1_soft_start.IsOn = true;
            }
            // An optional input is enabled only when both the step toggle and its own toggle are
            // on. Only an enabled input is reset to white, so a disabled one keeps whatever color
            // it had.
            tbx_Ts1_soft_star_time.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_soft_start.IsOn;
            if( tbx_Ts1_soft_star_time.IsEnabled ) {
                tbx_Ts1_soft_star_time.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            // The text is the stored value's ToString(), the same form CheckModified and the
            // recolor methods compare against, so a freshly loaded box matches its reference.
            tbx_Ts1_soft_star_time.Text = m_pTransitParam.m_uTransit_Soft_Start_Time.ToString();
            // int.Parse of a single binary digit yields 0 or 1, the direction index.
            cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex = int.Parse( szMotControlBits.Substring( 7, 1 ) );

            tbx_Ts1_drctn_spd.Text = m_pTransitParam.m_uTransit_Speed.ToString();

            // 速度プロファイル生成
            if( szMotControlBits.Substring( 3, 1 ) == "0" ) {
                tgl_Ts1_slwdwn_ctrl.IsOn = false;
            } else {
                tgl_Ts1_slwdwn_ctrl.IsOn = true;
            }
            // Same gating as soft start, driven by bit 4 and the hidden slowdown toggle.
            tbx_Ts1_start_trq.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_slwdwn_ctrl.IsOn;
            if( tbx_Ts1_start_trq.IsEnabled ) {
                tbx_Ts1_start_trq.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_start_trq.Text = m_pTransitParam.m_uTransit_Slowdown_Start_Trq.ToString();


            // ステップ実行完了条件
            cmbbx_Ts1_cmplt_cnd.SelectedIndex = Convert.ToInt32( szStepCompBits.Substring( 6, 2 ), 2 );
            // Only the threshold box selected by the completion index is reset to white. Any index
            // other than 0 or 1 whitens the time box. All three threshold boxes are refilled
            // whichever is selected.
            if( cmbbx_Ts1_cmplt_cnd.SelectedIndex == 0 ) {
                tbx_Ts1_cmplt_cnd_trq_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            } else if( cmbbx_Ts1_cmplt_cnd.SelectedIndex == 1 ) {
                tbx_Ts1_cmplt_cnd_rtt_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            } else {
                tbx_Ts1_cmplt_cnd_time_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_cmplt_cnd_trq_thshd.Text = m_pTransitParam.m_uTransit_Torque_Threshold.ToString();
            tbx_Ts1_cmplt_cnd_rtt_thshd.Text = m_pTransitParam.m_uTransit_Angle_Threshold.ToString();
            tbx_Ts1_cmplt_cnd_time_thshd.Text = m_pTransitParam.m_uTransit_Time_Threshold.ToString();

            // ステップエラー条件トルク下限有効/無効
            if( szErrCondBits.Substring( 7, 1 ) == "0" ) {
                tgl_Ts1_trq_low_thshd.IsOn = false;
            } else {
                tgl_Ts1_trq_low_thshd.IsOn = true;
            }
            // Torque lower bound, from error bit 0.
            tbx_Ts1_trq_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_trq_low_thshd.IsOn;
            if( tbx_Ts1_trq_low_thshd.IsEnabled ) {
                tbx_Ts1_trq_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_trq_low_thshd.Text = m_pTransitParam.m_uTransit_Torque_Lower_Err_Val.ToString();
            // ステップエラー条件トルク上限有効/無効
            if( szErrCondBits.Substring(6, 1) == "0" ) {
                tgl_Ts1_trq_upp_thshd.IsOn = false;
            } else {
                tgl_Ts1_trq_upp_thshd.IsOn = true;
            }
            // Torque upper bound, from error bit 1.
            tbx_Ts1_trq_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_trq_upp_thshd.IsOn;
            if( tbx_Ts1_trq_upp_thshd.IsEnabled ) {
                tbx_Ts1_trq_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_trq_upp_thshd.Text = m_pTransitParam.m_uTransit_Torque_Upper_Err_Val.ToString();

            // ステップエラー条件角度下限有効/無効
            if( szErrCondBits.Substring(5, 1) == "0" ) {
                tgl_Ts1_agl_low_thshd.IsOn = false;
            } else {
                tgl_Ts1_agl_low_thshd.IsOn = true;
            }
            // Angle lower bound, from error bit 2.
            tbx_Ts1_agl_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_agl_low_thshd.IsOn;
            if( tbx_Ts1_agl_low_thshd.IsEnabled ) {
                tbx_Ts1_agl_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_agl_low_thshd.Text = m_pTransitParam.m_uTransit_Angle_Lower_Err_Val.ToString();
            // ステップエラー条件角度上限有効/無効
            if( szErrCondBits.Substring(4, 1) == "0" ) {
                tgl_Ts1_agl_upp_thshd.IsOn = false;
            } else {
                tgl_Ts1_agl_upp_thshd.IsOn = true;
            }
            // Angle upper bound, from error bit 3.
            tbx_Ts1_agl_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_agl_upp_thshd.IsOn;
            if( tbx_Ts1_agl_upp_thshd.IsEnabled ) {
                tbx_Ts1_agl_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_agl_upp_thshd.Text = m_pTransitParam.m_uTransit_Angle_Upper_Err_Val.ToString();

            // ステップエラー条件ステップ時間下限有効/無効
            if( szErrCondBits.Substring(3, 1) == "0" ) {
                tgl_Ts1_time_low_thshd.IsOn = false;
            } else {
                tgl_Ts1_time_low_thshd.IsOn = true;
            }
            // Step time lower bound, from error bit 4.
            tbx_Ts1_time_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_time_low_thshd.IsOn;
            if( tbx_Ts1_time_low_thshd.IsEnabled ) {
                tbx_Ts1_time_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_time_low_thshd.Text = m_pTransitParam.m_uTransit_Time_Lower_Err_Val.ToString();
            // ステップエラー条件ステップ時間上限有効/無効
            if( szErrCondBits.Substring(2, 1) == "0" ) {
                tgl_Ts1_time_upp_thshd.IsOn = false;
            } else {
                tgl_Ts1_time_upp_thshd.IsOn = true;
            }
            // Step time upper bound, from error bit 5.
            tbx_Ts1_time_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_time_upp_thshd.IsOn;
            if( tbx_Ts1_time_upp_thshd.IsEnabled ) {
                tbx_Ts1_time_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            tbx_Ts1_time_upp_thshd.Text = m_pTransitParam.m_uTransit_Time_Upper_Err_Val.ToString();

            // ステップ切り替え　移動、空転
            cmbbx_Ts1_stp_swtch_mthd.SelectedIndex = Convert.ToInt32( szMotControlBits.Substring( 6, 1 ), 2 );
            // ステップ終了後、ウェイト　有効／無効
            if( szMotControlBits.Substring( 4, 1 ) == "0" ) {
                tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn = false;
            } else {
                tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn = true;
            }
            // The wait condition combo is usable only while both the step and the
            // wait-after-completion toggle are on.
            cmbbx_Ts1_wait_cnd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn;
            if( cmbbx_Ts1_wait_cnd.IsEnabled ) {
                cmbbx_Ts1_wait_cnd.Background = new SolidColorBrush( Windows.UI.Colors.White );
            }
            // The wait condition index comes from bits 3 and 2 of the completion flags.
            cmbbx_Ts1_wait_cnd.SelectedIndex = Convert.ToInt32( szStepCompBits.Substring( 4, 2 ), 2 );
            int iWaitCnd = cmbbx_Ts1_wait_cnd.SelectedIndex;
            // Index 0 always disables the wait-time box. Index 1 enables it only under both
            // toggles. Any other index leaves its enabled state as it was.
            if( iWaitCnd == 0 ) {         // Touch OFF待ち
                tbx_Ts1_wait_time.IsEnabled = false;
            } else if( iWaitCnd == 1 ) {  // 時間
                tbx_Ts1_wait_time.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn;
                if( tbx_Ts1_wait_time.IsEnabled ) {
                    tbx_Ts1_wait_time.Background = new SolidColorBrush( Windows.UI.Colors.White );
                }
            }
            tbx_Ts1_wait_time.Text = m_pTransitParam.m_uTransit_Wait_Time.ToString();

            // Always true; nothing in the method reports failure through the return value.
            return true;
        }

        //
        // GetSaveQueries()
        // SQL文字列を作成する
        //
        public string GetSaveQueries()
        {
            // Each toggle becomes 1 or 0 for the SQL text. iEnabled fills placeholder {28}, which
            // is used in the first SET item although it is the last argument.
            int     iEnabled = tgl_Ts1_stp_ctrl.IsOn ? 1 : 0;
            int     iScEnb, cScCtrl, siStpLowErrEnb, siStpUppErrEnb, miStpLowErrEnb, miStpUppErrEnb, tiStpLowErrEnb, tiStpUppErrEnb;
            int     iMtrSwtch;
            if( tgl_Ts1_soft_start.IsOn ) {
                iScEnb = 1;
            } else {
                iScEnb = 0;
            }
            if( tgl_Ts1_slwdwn_ctrl.IsOn ) {
                cScCtrl = 1;
            } else {
                cScCtrl = 0;
            }
            if( tgl_Ts1_trq_low_thshd.IsOn ) {
                siStpLowErrEnb = 1;
            } else {
                siStpLowErrEnb = 0;
            }
            if( tgl_Ts1_trq_upp_thshd.IsOn ) {
                siStpUppErrEnb = 1;
            } else {
                siStpUppErrEnb = 0;
            }
            if( tgl_Ts1_agl_low_thshd.IsOn ) {
                miStpLowErrEnb = 1;
            } else {
                miStpLowErrEnb = 0;
            }
            if( tgl_Ts1_agl_upp_thshd.IsOn ) {
                miStpUppErrEnb = 1;
            } else {
                miStpUppErrEnb = 0;
            }
            if( tgl_Ts1_time_low_thshd.IsOn ) {
                tiStpLowErrEnb = 1;
            } else {
                tiStpLowErrEnb = 0;
            }
            if( tgl_Ts1_time_upp_thshd.IsOn ) {
                tiStpUppErrEnb = 1;
            } else {
                tiStpUppErrEnb = 0;
            }
            if( tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn ) {
                iMtrSwtch = 1;
            } else {
                iMtrSwtch = 0;
            }
            // Placeholder {0} is the 1-based step number appended to every column name, so step
            // index 0 writes TRANSIT_SPEED1. Placeholder {27} is the job id in the WHERE clause.
            // Combo indexes go in as raw numbers, and every text box passes through ToSqlNumber.
            // That call throws on non-numeric text, so one bad box stops the whole statement from
            // being built.
            return String.Format(
                "UPDATE `t_job_parameter` SET \r\n" +
                "`TRANSIT_STEP_CTRL{0}`={28},\r\n" + // iEnabled
                "`TRANSIT_SOFT_START{0}`={1},\r\n" + // iScEnb
                "`TRANSIT_SOFT_START_TIME{0}`={2},\r\n" +
                "`TRANSIT_MOTOR_DIRECTION{0}`={3},\r\n" +
                "`TRANSIT_SPEED{0}`= {4},\r\n" +
                "`TRANSIT_SLOWDOWN_CTRL{0}`={5},\r\n" + // cScCtrl
                "`TRANSIT_SLOWDOWN_START_TRQ{0}`={6},\r\n" +
                "`TRANSIT_COMPLETION_CONDITION{0}`={7},\r\n" +
                "`TRANSIT_TORQUE_THRESHOLD{0}`={8},\r\n" +
                "`TRANSIT_ANGLE_THRESHOLD{0}`={9},\r\n" +
                "`TRANSIT_TIME_THRESHOLD{0}`={10},\r\n" +
                "`TRANSIT_TORQUE_LOWER_ERR{0}`={11},\r\n" + // siStpLowErrEnb
                "`TRANSIT_TORQUE_UPPER_ERR{0}`={12},\r\n" + // siStpUppErrEnb
                "`TRANSIT_TORQUE_LOWER_ERR_VAL{0}`={13},\r\n" +
                "`TRANSIT_TORQUE_UPPER_ERR_VAL{0}`={14},\r\n" +
                "`TRANSIT_ANGLE_LOWER_ERR{0}`={15},\r\n" + // miStpLowErrEnb
                "`TRANSIT_ANGLE_UPPER_ERR{0}`={16},\r\n" + // miStpUppErrEnb
                "`TRANSIT_ANGLE_LOWER_ERR_VAL{0}`={17},\r\n" +
                "`TRANSIT_ANGLE_UPPER_ERR_VAL{0}`={18},\r\n" +
                "`TRANSIT_TIME_LOWER_ERR{0}`={19},\r\n" + // tiStpLowErrEnb
                "`TRANSIT_TIME_UPPER_ERR{0}`={20},\r\n" + // tiStpUppErrEnb
                "`TRANSIT_TIME_LOWER_ERR_VAL{0}`={21},\r\n" +
                "`TRANSIT_TIME_UPPER_ERR_VAL{0}`={22},\r\n" +
                "`TRANSIT_STEP_SWITCHING{0}`={23},\r\n" +
                "`TRANSIT_STEP_WAIT{0}`={24},\r\n" + // iMtrSwtch
                "`TRANSIT_WAIT_CONDITION{0}`={25},\r\n" +
                "`TRANSIT_WAIT_TIME{0}`={26}\r\n" +
                "WHERE `JOB_ID`={27};",
                ( m_iStepIndex + 1 ).ToString(),
                iScEnb.ToString(), ToSqlNumber( tbx_Ts1_soft_star_time.Text ),
                cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex.ToString(), ToSqlNumber( tbx_Ts1_drctn_spd.Text ),
                cScCtrl.ToString(), ToSqlNumber( tbx_Ts1_start_trq.Text ), cmbbx_Ts1_cmplt_cnd.SelectedIndex.ToString(),
                ToSqlNumber( tbx_Ts1_cmplt_cnd_trq_thshd.Text ), ToSqlNumber( tbx_Ts1_cmplt_cnd_rtt_thshd.Text ), ToSqlNumber( tbx_Ts1_cmplt_cnd_time_thshd.Text ),
                siStpLowErrEnb.ToString(), siStpUppErrEnb.ToString(), ToSqlNumber( tbx_Ts1_trq_low_thshd.Text ), ToSqlNumber( tbx_Ts1_trq_upp_thshd.Text ),
                miStpLowErrEnb.ToString(), miStpUppErrEnb.ToString(), ToSqlNumber( tbx_Ts1_agl_low_thshd.Text ), ToSqlNumber( tbx_Ts1_agl_upp_thshd.Text ),
                tiStpLowErrEnb.ToString(), tiStpUppErrEnb.ToString(), ToSqlNumber( tbx_Ts1_time_low_thshd.Text ), ToSqlNumber( tbx_Ts1_time_upp_thshd.Text ),
                cmbbx_Ts1_stp_swtch_mthd.SelectedIndex.ToString(), iMtrSwtch.ToString(),
                cmbbx_Ts1_wait_cnd.SelectedIndex.ToString(), ToSqlNumber( tbx_Ts1_wait_time.Text ),
                m_pJobParam.JobID.ToString(), iEnabled.ToString()
            );
        }

        //
        // ToSqlNumber( IN_szText )
        // 入力値を数値として解釈し、SQL用の数値文字列に変換する
        //
        private static string ToSqlNumber( string IN_szText )
        {
            // NumberStyles.Float accepts surrounding white space, a leading sign, a decimal point
            // and an exponent, but no thousands separator. Parsing uses the current culture and
            // output uses the invariant culture, so under a culture with comma decimals "2,5"
            // becomes "2.5". decimal keeps the typed scale, so "1.50" stays "1.50". Empty or
            // non-numeric text throws.
            return decimal.Parse( IN_szText, NumberStyles.Float, CultureInfo.CurrentCulture ).ToString( CultureInfo.InvariantCulture );
        }

        //
        // GetExportData( bool IN_bTitle )
        // データエクスポート用データを作成する
        //
        public string[] GetExportData( bool IN_bTitle )
        {
            // Both branches replace this empty array, so callers always get 27 entries.
            string[] arrRet = new string[0];

            // Titles and values are built in the same order as the SET list in GetSaveQueries, so
            // titles[i] names values[i]. Values are exported as shown: toggles as bool.ToString
            // ("True"/"False") and text boxes as typed. GetSaveQueries, by contrast, writes 1/0
            // and normalized numbers.
            if( IN_bTitle ) {
                // 項目名を返す
                string  szStepIndex = ( m_iStepIndex + 1 ).ToString();
                arrRet = new string[] { "TRANSIT_STEP_CTRL" + szStepIndex, "TRANSIT_SOFT_START" + szStepIndex, "TRANSIT_SOFT_START_TIME" + szStepIndex,
                    "TRANSIT_MOTOR_DIRECTION" + szStepIndex, "TRANSIT_SPEED" + szStepIndex, "TRANSIT_SLOWDOWN_CTRL" + szStepIndex,
                    "TRANSIT_SLOWDOWN_START_TRQ" + szStepIndex, "TRANSIT_COMPLETION_CONDITION" + szStepIndex, "TRANSIT_TORQUE_THRESHOLD" + szStepIndex,
                    "TRANSIT_ANGLE_THRESHOLD" + szStepIndex, "TRANSIT_TIME_THRESHOLD" + szStepIndex, "TRANSIT_TORQUE_LOWER_ERR" + szStepIndex,
                    "TRANSIT_TORQUE_UPPER_ERR" + szStepIndex, "TRANSIT_TORQUE_LOWER_ERR_VAL" + szStepIndex, "TRANSIT_TORQUE_UPPER_ERR_VAL" + szStepIndex,
                    "TRANSIT_ANGLE_LOWER_ERR" + szStepIndex, "TRANSIT_ANGLE_UPPER_ERR" + szStepIndex, "TRANSIT_ANGLE_LOWER_ERR_VAL" + szStepIndex,
                    "TRANSIT_ANGLE_UPPER_ERR_VAL" + szStepIndex, "TRANSIT_TIME_LOWER_ERR" + szStepIndex, "TRANSIT_TIME_UPPER_ERR" + szStepIndex,
                    "TRANSIT_TIME_LOWER_ERR_VAL" + szStepIndex, "TRANSIT_TIME_UPPER_ERR_VAL" + szStepIndex, "TRANSIT_STEP_SWITCHING" + szStepIndex,
                    "TRANSIT_STEP_WAIT" + szStepIndex, "TRANSIT_WAIT_CONDITION" + szStepIndex, "TRANSIT_WAIT_TIME" + szStepIndex
                };
            } else {
                // 値を返す
                arrRet = new string[] {  
                    tgl_Ts1_stp_ctrl.IsOn.ToString(), tgl_Ts1_soft_start.IsOn.ToString(), tbx_Ts1_soft_star_time.Text,
                    cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex.ToString(), tbx_Ts1_drctn_spd.Text, tgl_Ts1_slwdwn_ctrl.IsOn.ToString(),
                    tbx_Ts1_start_trq.Text, cmbbx_Ts1_cmplt_cnd.SelectedIndex.ToString(), tbx_Ts1_cmplt_cnd_trq_thshd.Text,
                    tbx_Ts1_cmplt_cnd_rtt_thshd.Text, tbx_Ts1_cmplt_cnd_time_thshd.Text, tgl_Ts1_trq_low_thshd.IsOn.ToString(),
                    tgl_Ts1_trq_upp_thshd.IsOn.ToString(), tbx_Ts1_trq_low_thshd.Text, tbx_Ts1_trq_upp_thshd.Text,
                    tgl_Ts1_agl_low_thshd.IsOn.ToString(), tgl_Ts1_agl_upp_thshd.IsOn.ToString(), tbx_Ts1_agl_low_thshd.Text,
                    tbx_Ts1_agl_upp_thshd.Text, tgl_Ts1_time_low_thshd.IsOn.ToString(), tgl_Ts1_time_upp_thshd.IsOn.ToString(),
                    tbx_Ts1_time_low_thshd.Text, tbx_Ts1_time_upp_thshd.Text, cmbbx_Ts1_stp_swtch_mthd.SelectedIndex.ToString(),
                    tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn.ToString(), cmbbx_Ts1_wait_cnd.SelectedIndex.ToString(), tbx_Ts1_wait_time.Text
                };
            }

            return arrRet;
        }

        //
        // GetSpeedData()
        // 速度プロファイルに必要なデータを配列化して返す
        //
        public GraphData GetSpeedData()
        {
            // The title text is looked up as in PopulateData; the step number is attached only
            // when the step is on.
            string  szStepIndex = m_hMultiLanguage.m_dicPages["TransitStepParametersPage"]["0000"][m_hMultiLanguage.m_iCurrentLanguage];
            // Stays null when the step is off or when the direction index is neither 0 nor 1.
            GraphData   hRetData = null;
            try {
                // 機能使用の設定
                if( tgl_Ts1_stp_ctrl.IsOn ) {
                    string  szStepP1 = ( m_iStepIndex + 1 ).ToString();
                    string  szJudVal;
                    // The judgement value is the text of the threshold box selected by the
                    // completion index. Index 2, and any other index, falls through to the time
                    // box.
                    if( cmbbx_Ts1_cmplt_cnd.SelectedIndex == 0 ) {
                        szJudVal = tbx_Ts1_cmplt_cnd_trq_thshd.Text;
                    } else if( cmbbx_Ts1_cmplt_cnd.SelectedIndex == 1 ) {
                        szJudVal = tbx_Ts1_cmplt_cnd_rtt_thshd.Text;
                    } else {
                        szJudVal = tbx_Ts1_cmplt_cnd_time_thshd.Text;
                    }
                    if( m_hMultiLanguage.m_iCurrentLanguage == 9 ) {
                        szStepIndex = szStepP1 + szStepIndex;
                    } else {
                        szStepIndex += szStepP1;
                    }
                    // Direction index 1 negates the speed, so "1200" becomes -1200 in the graph
                    // data. The completion combo's SelectedValue text is passed as the condition
                    // label.
                    if( cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex == 0 ) {
                        hRetData = new GraphData( szStepIndex, double.Parse( tbx_Ts1_drctn_spd.Text ), cmbbx_Ts1_cmplt_cnd.SelectedValue.ToString(), szJudVal );
                    } else if( cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex == 1 ) {
                        hRetData = new GraphData( szStepIndex, -1 * double.Parse( tbx_Ts1_drctn_spd.Text ), cmbbx_Ts1_cmplt_cnd.SelectedValue.ToString(), szJudVal );
                    }
                }
            } catch( Exception ) {
                // Any failure returns null instead of throwing. Examples are speed text that
                // double.Parse rejects, or no selected completion value, which makes SelectedValue
                // null.
                return( null );
            }
            return( hRetData );
        }

        //
        // GetStepStrategyData()
        // ダッシュボードページにステップ切り替え方法を通達する
        //
        public int GetStepStrategyData()
        {
            // Returns the switching combo index while the step is on; this can be -1 if nothing is
            // selected. It also returns -1 when the step is off or something throws, so the caller
            // cannot tell these cases apart.
            int     iStepStrategyData = 0;
            try {
                // 機能使用の設定
                if( tgl_Ts1_stp_ctrl.IsOn ) {
                    // A disabled step reports -1 rather than its stored switching method.
                    iStepStrategyData = cmbbx_Ts1_stp_swtch_mthd.SelectedIndex; // 0:移動, 1:空転
                } else {
                    return( -1 );
                }
            } catch( Exception ) {
                return( -1 );
            }
            return( iStepStrategyData );
        }

        //
        // PopulateGraph()
        // グラフにデータをセットする
        //
        private void PopulateGraph()
        {
            // The null check skips the raise when nothing is subscribed, as happens during the
            // constructor's InitControls call.
            if( PopulateGraphEvent != null ) {
                PopulateGraphEvent();
            }
        }

        //
        // CallIsEnabledChangedEvent( IN_bEnabled )
        // Step活性状態をJobOperationPage側に伝える
        //
        private void CallIsEnabledChangedEvent( bool IN_bEnabled )
        {
            if( IsEnabledChanged != null ) {
                // Passes the stored 0-based index, not the displayed step number.
                IsEnabledChanged( m_iStepIndex, IN_bEnabled );
            }
        }

        //
        // SetStepIsEnabled( IN_bIsEnabled )
        // このStepのIsEnabledが自動的に設定されるのでここで回避する
        //
        public void SetStepIsEnabled( bool IN_bIsEnabled )
        {
            // Disabling also forces the toggle off. Enabling only unlocks the toggle and leaves
            // IsOn as it was.
            tgl_Ts1_stp_ctrl.IsEnabled = IN_bIsEnabled;
            if( !IN_bIsEnabled ) {
                tgl_Ts1_stp_ctrl.IsOn = false;
            }
        }

        //
        // VerifyInputData()
        // 入力データにNGがないか
        //
        public List<string> VerifyInputData()
        {
            // An empty list means no problem was found. Each message carries the 1-based step
            // number.
            List<string>    lstNG = new List<string>();

            // 機能使用の設定
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                string  szStepIndex = ( m_iStepIndex + 1 ).ToString();
                // A pair is checked only when both of its bounds are on. Equal bounds pass, while
                // lower 5 with upper 3 adds a message. double.Parse is not guarded, so non-numeric
                // text in an active pair throws out of this method.
                if( tgl_Ts1_trq_low_thshd.IsOn && tgl_Ts1_trq_upp_thshd.IsOn ) {
                    if( double.Parse( tbx_Ts1_trq_low_thshd.Text ) > double.Parse( tbx_Ts1_trq_upp_thshd.Text ) ) {
                        lstNG.Add( "Transit Step" + szStepIndex + "　ステップエラー条件 トルク下限／上限" );
                    }
                }
                // Same lower-not-above-upper rule for the angle bounds.
                if( tgl_Ts1_agl_low_thshd.IsOn && tgl_Ts1_agl_upp_thshd.IsOn ) {
                    if( double.Parse( tbx_Ts1_agl_low_thshd.Text ) > double.Parse( tbx_Ts1_agl_upp_thshd.Text ) ) {
                        lstNG.Add( "Transit Step" + szStepIndex + "　ステップエラー条件 角度下限／上限" );
                    }
                }
                // Same rule for the step time bounds.
                if( tgl_Ts1_time_low_thshd.IsOn && tgl_Ts1_time_upp_thshd.IsOn ) {
                    if( double.Parse( tbx_Ts1_time_low_thshd.Text ) > double.Parse( tbx_Ts1_time_upp_thshd.Text ) ) {
                        lstNG.Add( "Transit Step" + szStepIndex + "　ステップエラー条件 時間下限／上限" );
                    }
                }
            }

            // Returned whether or not the step is on; a disabled step always yields an empty list.
            return( lstNG );
        }

        //
        // tgl_Ts1_stp_ctrl_Toggled
        //   Stepの機能設定を変更したらグラフを変える必要がある
        // 
        private void tgl_Ts1_stp_ctrl_Toggled( object sender, RoutedEventArgs e )
        {
            // Listeners hear the new state first. InitControls then recomputes every dependent
            // enabled state and raises PopulateGraphEvent.
            CallIsEnabledChangedEvent( tgl_Ts1_stp_ctrl.IsOn );
            InitControls();
        }

        //
        // tgl_Ts1_soft_start_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_soft_start_Toggled( object sender, RoutedEventArgs e )
        {
            // The soft start time is editable only while both the step and soft start are on.
            tbx_Ts1_soft_star_time.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_soft_start.IsOn;
        }

        //
        // tbx_Ts1_soft_star_time_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_soft_star_time_TextChanged( object sender, TextChangedEventArgs e )
        {
            // After the format check, the recolor method is called directly with null arguments it
            // never reads, so every edit updates the yellow/white mark.
            CommonUtil.CheckInputFormatOfDouble( sender, 1, 2 );
            tbx_Ts1_soft_star_time_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_soft_star_time_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.1～2.55の間であるかのチェック）
        //
        private void tbx_Ts1_soft_star_time_LostFocus( object sender, RoutedEventArgs e )
        {
            // Runs only when the box loses focus, so text outside the range can stay in the box
            // while typing, and CheckModified or GetSaveQueries would read it as it is.
            CommonUtil.CheckInputRangeOfDouble( sender, 0.1, 2.55, 0.1 );
        }

        //
        // cmbbx_Ts1_mtr_drctn_rttn_SelectionChanged
        //   コンボボックスに新たな値が選択された際のチェック＆グラフの更新を行う
        // 
        private void cmbbx_Ts1_mtr_drctn_rttn_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Compares the combo index with bit 0 of the stored motor flags, recoloring only while
            // the step is on. The graph redraw is requested either way, because direction sets the
            // speed's sign in GetSpeedData.
            string  szMotControlBits = Convert.ToString( m_pTransitParam.m_uMotorControlFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                if( cmbbx_Ts1_mtr_drctn_rttn.SelectedIndex == Convert.ToInt32( szMotControlBits.Substring( 7, 1 ), 2 ) ) {
                    cmbbx_Ts1_mtr_drctn_rttn.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    cmbbx_Ts1_mtr_drctn_rttn.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
            PopulateGraph();
        }

        //
        // tbx_Ts1_drctn_spd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_drctn_spd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Integer format check. The speed also feeds GetSpeedData, so each edit requests a
            // redraw.
            CommonUtil.CheckInputFormatOfInt( sender );
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                // String comparison with the stored speed text, so a leading zero counts as a
                // change.
                if( tbx_Ts1_drctn_spd.Text == m_pTransitParam.m_uTransit_Speed.ToString() ) {
                    tbx_Ts1_drctn_spd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_drctn_spd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
            PopulateGraph();
        }

        //
        // tbx_Ts1_drctn_spd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が1～65535の間であるかのチェック）
        //
        private void tbx_Ts1_drctn_spd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfInt( sender, 1, 65535, 1 );
        }

        //
        // tgl_Ts1_slwdwn_ctrl_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_slwdwn_ctrl_Toggled( object sender, RoutedEventArgs e )
        {
            // The start torque box follows the step toggle and the hidden slowdown toggle.
            tbx_Ts1_start_trq.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_slwdwn_ctrl.IsOn;
        }

        //
        // tbx_Ts1_start_trq_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_start_trq_TextChanged( object sender, TextChangedEventArgs e )
        {
            // No graph redraw here, since start torque is not part of GetSpeedData.
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_start_trq_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_start_trq_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_start_trq_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // cmbbx_Ts1_cmplt_cnd_SelectionChanged
        //   コンボボックスに新たな値が選択された際のチェック＆グラフの更新を行う
        // 
        private void cmbbx_Ts1_cmplt_cnd_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Compares the combo with bits 1 and 0 of the stored completion flags, as
            // CheckModified does.
            string  szStepCompBits = Convert.ToString( m_pTransitParam.m_uStepCompleteConditionsFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                if( cmbbx_Ts1_cmplt_cnd.SelectedIndex == Convert.ToInt32( szStepCompBits.Substring( 6, 2 ), 2 ) ) {
                    cmbbx_Ts1_cmplt_cnd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    cmbbx_Ts1_cmplt_cnd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }

            // When the step is off, all three threshold boxes are disabled. When it is on, exactly
            // one is enabled for index 0, 1 or 2. Any other index, including -1 with nothing
            // selected, leaves their states unchanged.
            if( !tgl_Ts1_stp_ctrl.IsOn ) {
                tbx_Ts1_cmplt_cnd_trq_thshd.IsEnabled = false;
                tbx_Ts1_cmplt_cnd_rtt_thshd.IsEnabled = false;
                tbx_Ts1_cmplt_cnd_time_thshd.IsEnabled = false;
            } else {
                int index = cmbbx_Ts1_cmplt_cnd.SelectedIndex;
                if( index == 0 ) {
                    tbx_Ts1_cmplt_cnd_trq_thshd.IsEnabled = true;
                    tbx_Ts1_cmplt_cnd_rtt_thshd.IsEnabled = false;
                    tbx_Ts1_cmplt_cnd_time_thshd.IsEnabled = false;
                } else if( index == 1 ) {
                    tbx_Ts1_cmplt_cnd_trq_thshd.IsEnabled = false;
                    tbx_Ts1_cmplt_cnd_rtt_thshd.IsEnabled = true;
                    tbx_Ts1_cmplt_cnd_time_thshd.IsEnabled = false;
                } else if( index == 2 ) {
                    tbx_Ts1_cmplt_cnd_trq_thshd.IsEnabled = false;
                    tbx_Ts1_cmplt_cnd_rtt_thshd.IsEnabled = false;
                    tbx_Ts1_cmplt_cnd_time_thshd.IsEnabled = true;
                }
            }
            // A redraw is needed because GetSpeedData uses the selected condition's label and
            // threshold text.
            PopulateGraph();
        }

        //
        // tbx_Ts1_cmplt_cnd_trq_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_cmplt_cnd_trq_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Threshold edits request a redraw because GetSpeedData passes the selected box's text
            // as the judgement value.
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_cmplt_cnd_trq_thshd_IsEnabledChanged( null, null );
            PopulateGraph();
        }

        //
        // tbx_Ts1_cmplt_cnd_trq_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_cmplt_cnd_trq_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // tbx_Ts1_cmplt_cnd_rtt_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_cmplt_cnd_rtt_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // The angle boxes use format arguments (9, 1), while the torque and time boxes use (3,
            // 2).
            CommonUtil.CheckInputFormatOfDouble( sender, 9, 1 );
            tbx_Ts1_cmplt_cnd_rtt_thshd_IsEnabledChanged( null, null );
            PopulateGraph();
        }

        //
        // tbx_Ts1_cmplt_cnd_rtt_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.1～144000の間であるかのチェック）
        //
        private void tbx_Ts1_cmplt_cnd_rtt_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.1, 144000, 0.1 );
        }

        //
        // tbx_Ts1_cmplt_cnd_time_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_cmplt_cnd_time_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Same pattern as the torque threshold: format check, recolor, then redraw.
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_cmplt_cnd_time_thshd_IsEnabledChanged( null, null );
            PopulateGraph();
        }

        //
        // tbx_Ts1_cmplt_cnd_time_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_cmplt_cnd_time_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // tbx_Ts1_trq_low_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_trq_low_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Error-bound boxes only recolor; they do not feed the graph, so no redraw is
            // requested.
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_trq_low_thshd_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_trq_low_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_trq_low_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // tgl_Ts1_trq_low_thshd_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_trq_low_thshd_Toggled( object sender, RoutedEventArgs e )
        {
            // Each error-bound box follows the step toggle and its own bound toggle.
            tbx_Ts1_trq_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_trq_low_thshd.IsOn;
        }

        //
        // tgl_Ts1_trq_upp_thshd_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_trq_upp_thshd_Toggled( object sender, RoutedEventArgs e )
        {
            tbx_Ts1_trq_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_trq_upp_thshd.IsOn;
        }

        //
        // tbx_Ts1_trq_upp_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_trq_upp_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_trq_upp_thshd_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_trq_upp_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_trq_upp_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // tgl_Ts1_agl_low_thshd_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_agl_low_thshd_Toggled( object sender, RoutedEventArgs e )
        {
            tbx_Ts1_agl_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_agl_low_thshd.IsOn;
        }

        //
        // tbx_Ts1_agl_low_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_agl_low_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // The angle bounds share the angle threshold's format arguments.
            CommonUtil.CheckInputFormatOfDouble( sender, 9, 1 );
            tbx_Ts1_agl_low_thshd_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_agl_low_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.1～144000の間であるかのチェック）
        //
        private void tbx_Ts1_agl_low_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.1, 144000, 0.1 );
        }

        //
        // tgl_Ts1_agl_upp_thshd_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_agl_upp_thshd_Toggled( object sender, RoutedEventArgs e )
        {
            tbx_Ts1_agl_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_agl_upp_thshd.IsOn;
        }

        //
        // tbx_Ts1_agl_upp_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_agl_upp_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            CommonUtil.CheckInputFormatOfDouble( sender, 9, 1 );
            tbx_Ts1_agl_upp_thshd_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_agl_upp_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.1～144000の間であるかのチェック）
        //
        private void tbx_Ts1_agl_upp_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.1, 144000, 0.1 );
        }

        //
        // tgl_Ts1_time_low_thshd_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_time_low_thshd_Toggled( object sender, RoutedEventArgs e )
        {
            tbx_Ts1_time_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_time_low_thshd.IsOn;
        }

        //
        // tbx_Ts1_time_low_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_time_low_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            // The time bounds share the torque bounds' format arguments.
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_time_low_thshd_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_time_low_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_time_low_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // tgl_Ts1_time_upp_thshd_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_time_upp_thshd_Toggled( object sender, RoutedEventArgs e )
        {
            tbx_Ts1_time_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_time_upp_thshd.IsOn;
        }

        //
        // tbx_Ts1_time_upp_thshd_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_time_upp_thshd_TextChanged( object sender, TextChangedEventArgs e )
        {
            CommonUtil.CheckInputFormatOfDouble( sender, 3, 2 );
            tbx_Ts1_time_upp_thshd_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_time_upp_thshd_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.01～655.35の間であるかのチェック）
        //
        private void tbx_Ts1_time_upp_thshd_LostFocus( object sender, RoutedEventArgs e )
        {
            CommonUtil.CheckInputRangeOfDouble( sender, 0.01, 655.35, 0.01 );
        }

        //
        // cmbbx_Ts1_stp_swtch_mthd_SelectionChanged
        //   コンボボックスに新たな値が選択された際のチェック
        // 
        private void cmbbx_Ts1_stp_swtch_mthd_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Compares the combo with bit 1 of the stored motor flags. Switching method is not
            // part of GetSpeedData, so no redraw is requested.
            string  szMotControlBits = Convert.ToString( m_pTransitParam.m_uMotorControlFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                if( cmbbx_Ts1_stp_swtch_mthd.SelectedIndex == Convert.ToInt32( szMotControlBits.Substring( 6, 1 ), 2 ) ) {
                    cmbbx_Ts1_stp_swtch_mthd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    cmbbx_Ts1_stp_swtch_mthd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tgl_Ts1_wait_fnc_aft_stp_cmplt_Toggled
        //   有効/無効によって入力を有効/無効にする
        // 
        private void tgl_Ts1_wait_fnc_aft_stp_cmplt_Toggled( object sender, RoutedEventArgs e )
        {
            // The wait condition combo follows both toggles. The wait-time box is disabled for
            // index 0, follows both toggles for index 1, and is left unchanged for other indexes.
            cmbbx_Ts1_wait_cnd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn;
            int iWaitCnd = cmbbx_Ts1_wait_cnd.SelectedIndex;
            if( iWaitCnd == 0 ) {         // Touch OFF待ち
                tbx_Ts1_wait_time.IsEnabled = false;
            } else if( iWaitCnd == 1 ) {  // 時間
                tbx_Ts1_wait_time.IsEnabled = tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn;
            }
        }

        //
        // cmbbx_Ts1_wait_cnd_SelectionChanged
        //   コンボボックスに新たな値が選択された際のチェック
        // 
        private void cmbbx_Ts1_wait_cnd_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // Compares the combo with bits 3 and 2 of the stored completion flags.
            string  szStepCompBits = Convert.ToString( m_pTransitParam.m_uStepCompleteConditionsFlags, 2 ).PadLeft( 8, '0' ); // 2進数
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                if( cmbbx_Ts1_wait_cnd.SelectedIndex == Convert.ToInt32( szStepCompBits.Substring( 4, 2 ), 2 ) ) {
                    cmbbx_Ts1_wait_cnd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    cmbbx_Ts1_wait_cnd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }

            // With the step off, the wait-time box is disabled and the handler returns before the
            // index check.
            if( !tgl_Ts1_stp_ctrl.IsOn ) {
                tbx_Ts1_wait_time.IsEnabled = false;
                return;
            }
            int iWaitCnd = cmbbx_Ts1_wait_cnd.SelectedIndex;
            if( iWaitCnd == 0 ) {         // Touch OFF待ち
                tbx_Ts1_wait_time.IsEnabled = false;
            } else if( iWaitCnd == 1 ) {  // 時間
                // Here only the step toggle gates the wait-time box, while UpdateParam and the
                // wait toggle handler also require the wait toggle to be on.
                tbx_Ts1_wait_time.IsEnabled = true;
            }
        }

        //
        // tbx_Ts1_wait_time_TextChanged
        //   テキストボックスの入力チェック（入力できるのは数値のみ）
        //
        private void tbx_Ts1_wait_time_TextChanged( object sender, TextChangedEventArgs e )
        {
            // Wait time uses format arguments (2, 1).
            CommonUtil.CheckInputFormatOfDouble( sender, 2, 1 );
            tbx_Ts1_wait_time_IsEnabledChanged( null, null );
        }

        //
        // tbx_Ts1_wait_time_LostFocus
        //   テキストボックスにフォーカスが当たらなくなった際のチェック（数値が0.1～25.5の間であるかのチェック）
        //
        private void tbx_Ts1_wait_time_LostFocus( object sender, RoutedEventArgs e )
        {
            // Range check on focus loss, as for the other boxes.
            CommonUtil.CheckInputRangeOfDouble( sender, 0.1, 25.5, 0.1 );
        }

        //
        // InitControls()
        // トグル連動コントロール同士の連動をここで行うように修正
        //
        private void InitControls()
        {
            //機能使用の設定
            tgl_Ts1_soft_start.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            // Bitwise & on two bools gives the same result as &&, but both sides are always
            // evaluated.
            tbx_Ts1_soft_star_time.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_soft_start.IsOn;
            cmbbx_Ts1_mtr_drctn_rttn.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_drctn_spd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tgl_Ts1_slwdwn_ctrl.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_start_trq.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_slwdwn_ctrl.IsOn;
            cmbbx_Ts1_cmplt_cnd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            // The threshold boxes are updated only when something is selected; with no selection
            // they keep their previous enabled state.
            if( cmbbx_Ts1_cmplt_cnd.SelectedValue != null ) {
                tbx_Ts1_cmplt_cnd_trq_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & cmbbx_Ts1_cmplt_cnd.SelectedIndex == 0;
                tbx_Ts1_cmplt_cnd_rtt_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & cmbbx_Ts1_cmplt_cnd.SelectedIndex == 1;
                tbx_Ts1_cmplt_cnd_time_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & cmbbx_Ts1_cmplt_cnd.SelectedIndex == 2;
            }

            tgl_Ts1_trq_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_trq_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_trq_low_thshd.IsOn;
            tgl_Ts1_trq_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_trq_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_trq_upp_thshd.IsOn;

            tgl_Ts1_agl_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_agl_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_agl_low_thshd.IsOn;
            tgl_Ts1_agl_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_agl_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_agl_upp_thshd.IsOn;

            tgl_Ts1_time_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_time_low_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_time_low_thshd.IsOn;
            tgl_Ts1_time_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tbx_Ts1_time_upp_thshd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_time_upp_thshd.IsOn;

            // Switching method and the wait toggle depend only on the step toggle.
            cmbbx_Ts1_stp_swtch_mthd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            tgl_Ts1_wait_fnc_aft_stp_cmplt.IsEnabled = tgl_Ts1_stp_ctrl.IsOn;
            cmbbx_Ts1_wait_cnd.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn;
            if( cmbbx_Ts1_wait_cnd.SelectedValue != null ) {
                // Unlike the handlers, which test index 1, this compares the selected item's text
                // with the literal 時間.
                tbx_Ts1_wait_time.IsEnabled = tgl_Ts1_stp_ctrl.IsOn & tgl_Ts1_wait_fnc_aft_stp_cmplt.IsOn & ( cmbbx_Ts1_wait_cnd.SelectedValue.ToString() == "時間" );
            }
            // Ends with a redraw request, so toggling the step also refreshes the graph.
            PopulateGraph();
        }

        //
        // tbx_Ts1_soft_star_time_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_soft_star_time_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // These recolor methods are also called directly from the TextChanged handlers with
            // null arguments. They only recolor while the input is active and leave its color
            // untouched otherwise.
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_soft_start.IsOn ) {
                if( tbx_Ts1_soft_star_time.Text == m_pTransitParam.m_uTransit_Soft_Start_Time.ToString() ) {
                    tbx_Ts1_soft_star_time.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_soft_star_time.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_start_trq_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_start_trq_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_slwdwn_ctrl.IsOn ) {
                if( tbx_Ts1_start_trq.Text == m_pTransitParam.m_uTransit_Slowdown_Start_Trq.ToString() ) {
                    tbx_Ts1_start_trq.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_start_trq.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_cmplt_cnd_trq_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_cmplt_cnd_trq_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // Active means the step is on and the completion combo selects this box's index.
            if( tgl_Ts1_stp_ctrl.IsOn && cmbbx_Ts1_cmplt_cnd.SelectedIndex == 0 ) {
                if( tbx_Ts1_cmplt_cnd_trq_thshd.Text == m_pTransitParam.m_uTransit_Torque_Threshold.ToString() ) {
                    tbx_Ts1_cmplt_cnd_trq_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_cmplt_cnd_trq_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_cmplt_cnd_rtt_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_cmplt_cnd_rtt_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && cmbbx_Ts1_cmplt_cnd.SelectedIndex == 1 ) {
                if( tbx_Ts1_cmplt_cnd_rtt_thshd.Text == m_pTransitParam.m_uTransit_Angle_Threshold.ToString() ) {
                    tbx_Ts1_cmplt_cnd_rtt_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_cmplt_cnd_rtt_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_cmplt_cnd_time_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_cmplt_cnd_time_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && cmbbx_Ts1_cmplt_cnd.SelectedIndex == 2 ) {
                if( tbx_Ts1_cmplt_cnd_time_thshd.Text == m_pTransitParam.m_uTransit_Time_Threshold.ToString() ) {
                    tbx_Ts1_cmplt_cnd_time_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_cmplt_cnd_time_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_trq_low_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_trq_low_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_trq_low_thshd.IsOn ) {
                if( tbx_Ts1_trq_low_thshd.Text == m_pTransitParam.m_uTransit_Torque_Lower_Err_Val.ToString() ) {
                    tbx_Ts1_trq_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_trq_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_trq_upp_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_trq_upp_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_trq_upp_thshd.IsOn ) {
                if( tbx_Ts1_trq_upp_thshd.Text == m_pTransitParam.m_uTransit_Torque_Upper_Err_Val.ToString() ) {
                    tbx_Ts1_trq_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_trq_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_agl_low_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_agl_low_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_agl_low_thshd.IsOn ) {
                if( tbx_Ts1_agl_low_thshd.Text == m_pTransitParam.m_uTransit_Angle_Lower_Err_Val.ToString() ) {
                    tbx_Ts1_agl_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_agl_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_agl_upp_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_agl_upp_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_agl_upp_thshd.IsOn ) {
                if( tbx_Ts1_agl_upp_thshd.Text == m_pTransitParam.m_uTransit_Angle_Upper_Err_Val.ToString() ) {
                    tbx_Ts1_agl_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_agl_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_time_low_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_time_low_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_time_low_thshd.IsOn ) {
                if( tbx_Ts1_time_low_thshd.Text == m_pTransitParam.m_uTransit_Time_Lower_Err_Val.ToString() ) {
                    tbx_Ts1_time_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_time_low_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_time_upp_thshd_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_time_upp_thshd_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if( tgl_Ts1_stp_ctrl.IsOn && tgl_Ts1_time_upp_thshd.IsOn ) {
                if( tbx_Ts1_time_upp_thshd.Text == m_pTransitParam.m_uTransit_Time_Upper_Err_Val.ToString() ) {
                    tbx_Ts1_time_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_time_upp_thshd.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }

        //
        // tbx_Ts1_wait_time_IsEnabledChanged
        // コントロールが更新された際は色を戻す
        //
        private void tbx_Ts1_wait_time_IsEnabledChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            // Only the step toggle is checked here, so this box can turn yellow while the wait
            // feature itself is off.
            if( tgl_Ts1_stp_ctrl.IsOn ) {
                if( tbx_Ts1_wait_time.Text == m_pTransitParam.m_uTransit_Wait_Time.ToString() ) {
                    tbx_Ts1_wait_time.Background = new SolidColorBrush( Windows.UI.Colors.White );
                } else {
                    tbx_Ts1_wait_time.Background = new SolidColorBrush( Windows.UI.Colors.Yellow );
                }
            }
        }
    }
}
