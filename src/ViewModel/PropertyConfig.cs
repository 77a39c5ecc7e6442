/*
 * Turns localized resource entries into typed values for the app's screens. Nearly every property
 * is a read-only getter that goes straight to AppResources on each access, so nothing is cached
 * and the value read is whatever AppResources returns at that moment. Most properties hand back
 * the resource string unchanged. A few convert it. Colour entries pass through Color.FromHex, one
 * alignment entry is parsed to an int and cast to TextAlignment, and two flags pass through
 * bool.Parse. Beyond those conversions, each getter is independent: no call order is needed, and
 * the only state held by an instance is the errors array.
 */
using Xamarin.Forms;
using dorsario._1.ViewModel;
using dorsario._1.LocaleFiles;

namespace dorsario._1.ViewModel
{
    /// <summary>
    /// Has no constructor logic and no shared state, so any number of instances can be created and
    /// each one reads the same AppResources values. The one piece of instance data is the errors
    /// array. Everything else is computed on read, so a caller that reads a property twice pays the
    /// lookup and any parsing twice.
    /// </summary>
    public class PropertyConfig
    {
        /// <summary>
        /// A fixed list of three code strings set when the instance is built. It is public and
        /// mutable, so code holding the instance can replace the array or change its entries.
        /// Unlike every other value here, it does not come from AppResources.
        /// </summary>
        public string[] errors = { "1080001", "1080002", "1080003" };

        /// <summary>
        /// Returns the errors field itself, not a copy. A change made through this array is seen
        /// through errors and through any later call, and replacing errors changes what this getter
        /// returns from then on.
        /// </summary>
        public string[] errorCodeList
        {
            get
            {
                return errors;
            }
        }

        
        /// <summary>
        /// Passes AppResources.langCode through unchanged. Since nothing is stored, a caller that
        /// wants to notice a language change must read this again rather than keep an earlier
        /// result.
        /// </summary>
        public string langCode
        {
            get
            {
                return AppResources.langCode;
            }
        }


        /// <summary>
        /// Reads the alignment as a number stored in text and casts it to the Xamarin.Forms
        /// TextAlignment enum. There Start is 0, Center is 1 and End is 2. For example, an entry of
        /// "1" gives TextAlignment.Center.
        /// </summary>
        public TextAlignment Entry_TextAlign {
            get {
                // int.Parse throws on text that is not an integer and on null, and the exception
                // surfaces at the point where the property is read. A number outside 0 to 2 still
                // parses, and the cast does not check it, so it yields an enum value with no named
                // member.
                return (TextAlignment)int.Parse(AppResources.Entry_TextAlign);

            }
        }
        /// <summary>
        /// Every Color property follows this pattern. The resource string goes through
        /// Color.FromHex on each read, so a new Color is built every time, and the hex text in the
        /// resources controls both the colour and any alpha the string carries.
        /// </summary>
        public Color Fn_SubmitButon_Color {
            get {
                return Color.FromHex(AppResources.Fn_SubmitButon_Color);
            }
        }
        /// <summary>
        /// Kept separate from the button background colour above, so text and fill can be themed
        /// independently. Both still go through the same hex conversion.
        /// </summary>
        public Color Fn_SubmitButon_TextColor {
            get {
                return Color.FromHex(AppResources.Fn_SubmitButon_TextColor);
            }
        }
        /// <summary>
        /// Same hex conversion as the other colours. Only the resource entry differs.
        /// </summary>
        public Color hamburgerMenuColor {
            get
            {
                return Color.FromHex(AppResources.hamburgerMenuColor);
            }
        }
        /// <summary>
        /// Read fresh on each access, like every colour here. Changing the resource value alone is
        /// enough to change the colour.
        /// </summary>
        public Color dashboardPage_gridColor
        {
            get
            {
                return Color.FromHex(AppResources.dashboardPage_gridColor);
            }
        }
        /// <summary>
        /// This and the next properties down to Login_Label_Color form the login-screen colour set.
        /// Each reads its own hex entry, and none falls back to another if its entry is missing.
        /// </summary>
        public Color LoginScrns_Buton_TextColor {
            get {
                return Color.FromHex(AppResources.LoginScrns_Buton_TextColor);
            }
        }
        
        /// <summary>
        /// Background colour for the login screens. It goes through the same FromHex step, so the
        /// resource must hold hex text rather than a colour name.
        /// </summary>
        public Color loginScrens_Bg_Color {
            get {
                return Color.FromHex(AppResources.loginScrens_Bg_Color);
            }
        }
        public Color Login_Entry_Color {
            get {
                return Color.FromHex(AppResources.Login_Entry_Color);
            }
        }
        /// <summary>
        /// The Fn_ colours pair with the Fn_SubmitButon ones above, and each is still read and
        /// converted on its own.
        /// </summary>
        public Color Fn_Label_Color {
            
            get {
                return Color.FromHex(AppResources.Fn_Label_Color);
            }
        }
        /// <summary>
        /// The property name and its resource key are spelled the same way, Placholder. A new entry
        /// must match that spelling or the generated AppResources member will not line up.
        /// </summary>
        public Color Fn_Placholder_Color {
            get {
                return Color.FromHex(AppResources.Fn_Placholder_Color);
            }
        }
        public Color Login_Label_Color {
            get {
                return Color.FromHex(AppResources.Login_Label_Color);
            }
        }

        /// <summary>
        /// From here the string properties return the resource text exactly as stored. There is no
        /// trimming, no formatting and no null check, so an empty or null entry reaches the screen
        /// unchanged.
        /// </summary>
        public string Entry_MobileNum {
            get {
                return AppResources.Entry_MobileNum;
            }
        }

        /// <summary>
        /// A separate key from Entry_MobileNum, so the VAS screen can show different wording
        /// without changing the general mobile-number text.
        /// </summary>
        public string Entry_MobileNum_VAS
        {
            get
            {
                return AppResources.Entry_MobileNum_VAS;
            }
        }

        /// <summary>
        /// Returned as plain text. Any amount formatting or checking is left to the caller.
        /// </summary>
        public string Entry_Amt {
            get {
                return AppResources.Entry_Amt;
            }
        }
        public string Entry_TxnId {
            get {
                return AppResources.Entry_TxnId;
            }
        }

        /// <summary>
        /// The dashboard welcome text is its own key, separate from the main page one below, so the
        /// two can differ.
        /// </summary>
        public string Dash_WelcomeLabel
        {
            get
            {
                return AppResources.Dash_WelcomeLabel;
            }
        }


        /// <summary>
        /// The Mainpage_ group is read straight through. The property name matches its resource key
        /// for each member except Mainpage_LabelMsisdn1.
        /// </summary>
        public string Mainpage_WelcomeLabel
        {
            get
            { 
                return AppResources.Mainpage_WelcomeLabel;
            }
        }
        public string Mainpage_LabelMsisdn
        {
            get
            {
                return AppResources.Mainpage_LabelMsisdn;
            }
        }
        /// <summary>
        /// The property is named Mainpage_LabelMsisdn1, but it reads the resource key
        /// Mainpage_Msisdn1. Search for that key, not the property name, when editing the text.
        /// </summary>
        public string Mainpage_LabelMsisdn1
        {
            get
            {
                return AppResources.Mainpage_Msisdn1;
            }
        }
        /// <summary>
        /// The placeholder text is a separate key from the label above, so the prompt inside the
        /// field and the caption beside it are localized independently.
        /// </summary>
        public string Mainpage_MSISDNPlaceholder
        {
            get
            {
                return AppResources.Mainpage_MSISDNPlaceholder;
            }
        }
        public string Mainpage_ButtonText
        {
            get
            {
                return AppResources.Mainpage_ButtonText;
            }
        }
        
       
       

        /// <summary>
        /// The PinAuth_ properties supply the heading, field caption and button text for the PIN
        /// screen. All three are plain pass-throughs.
        /// </summary>
        public string PinAuth_Label {
            get {
                return AppResources.PinAuth_Label;
            }
        }
        
        public string PinAuth_pinLabel
        {
            get
            {
                return AppResources.PinAuth_pinLabel;
            }
        }
        public string PinAuth_submitButton
        {
            get
            {
                return AppResources.PinAuth_submitButton;
            }
        }
        /// <summary>
        /// The screen properties from here on mostly come in Label and submitButton pairs, each
        /// pair under a page prefix. Casing varies between pairs, as in SubmitButton on some pages,
        /// and it must match AppResources exactly.
        /// </summary>
        public string RechargePage_Label
        {
            get
            {
                return AppResources.RechargePage_Label;
            }
        }
        public string RechargePage_submitButton
        {
            get
            {
                return AppResources.RechargePage_submitButton;
            }
        }
        public string BillPayPage_Label
        {
            get
            {
                return AppResources.BillPayPage_Label;
            }
        }
        public string BillPayPage_submitButton
        {
            get
            {
                return AppResources.BillPayPage_submitButton;
            }
        }
        /// <summary>
        /// The GiftRch_ properties cover the gift screen: a heading, three field captions and a
        /// button. Each maps to a resource key of the same name.
        /// </summary>
        public string GiftRch_Label
        {
            get
            {
                return AppResources.GiftRch_Label;
            }
        }
        public string GiftRch_entryMsisdn
        {
            get
            {
                return AppResources.GiftRch_entryMsisdn;
            }
        }

        public string GiftRch_entryName
        {
            get
            {
                return AppResources.GiftRch_entryName;
            }
        }
        public string GiftRch_entryTo
        {
            get
            {
                return AppResources.GiftRch_entryTo;
            }
        }
        public string GiftRch_submitButton
        {
            get
            {
                return AppResources.GiftRch_submitButton;
            }
        }
        public string ElectronicVoucherPage_Label
        {
            get
            {
                return AppResources.ElectronicVoucherPage_Label;
            }
        }
        public string ElectronicVoucherPage_submitButton
        {
            get
            {
                return AppResources.ElectronicVoucherPage_submitButton;
            }
        }
        public string RechargeReversePage_Label
        {
            get
            {
                return AppResources.RechargeReversePage_Label;
            }
        }
        public string RechargeReversePage_submitButton
        {
            get
            {
                return AppResources.RechargeReversePage_submitButton;
            }
        }

        /// <summary>
        /// The VAS and DTH screen texts are spread through this part of the class rather than kept
        /// together. Their submit-button and product captions appear further down.
        /// </summary>
        public string VasRechargePage_Label
        {
            get
            {
                return AppResources.VasRechargePage_Label;
            }
        }

        public string DTHRechargePage_Label
        {
            get
            {
                return AppResources.DTHRechargePage_Label;
            }
        }



        /// <summary>
        /// The IRIS offers screen texts. Whether that screen is used at all is decided by the
        /// IrisOffersAllowed flag further down, not by these strings.
        /// </summary>
        public string IRISOffersPage_Label
        {
            get
            {
                return AppResources.IRISOffersPage_Label;
            }
        }
        public string IRISOffersPage_offer
        {
            get
            {
                return AppResources.IRISOffersPage_offer;
            }
        }
        public string IRISOffersPage_submitButton
        {
            get
            {
                return AppResources.IRISOffersPage_submitButton;
            }
        }

        public string VasRechargePage_submitButton
        {
            get
            {
                return AppResources.VasRechargePage_submitButton;
            }
        }

        /// <summary>
        /// Caption and button text for the other-balance screen. ReportsPage_OtherBalance below is
        /// a separate key for the same idea on the reports screen.
        /// </summary>
        public string OtherBalancePage_Label
        {
            get
            {
                return AppResources.OtherBalancePage_Label;
            }
        }
        public string OtherBalancePage_submitButton
        {
            get
            {
                return AppResources.OtherBalancePage_submitButton;
            }
        }

		public string ReportsPage_OtherBalance
		{
			get
			{
				return AppResources.ReportsPage_OtherBalance;
			}
		}

        public string DTHRechargePage_submitButton
        {
            get
            {
                return AppResources.DTHRechargePage_submitButton;
            }
        }

        /// <summary>
        /// Product and sub-product captions for the VAS screen. DTH has only a product caption
        /// here, with no sub-product counterpart.
        /// </summary>
        public string VasRechargePage_product
        {
            get
            {
                return AppResources.VasRechargePage_product;
            }
        }
        public string VasRechargePage_subProduct
        {
            get
            {
                return AppResources.VasRechargePage_subProduct;
            }
        }
        public string DTHRechargePage_product
        {
            get
            {
                return AppResources.DTHRechargePage_product;
            }
        }

       
       
       

        /// <summary>
        /// The ChangePin_ properties supply the heading, the button and three field captions: old,
        /// new and confirm. The matching popup messages are further down.
        /// </summary>
        public string ChangePin_Label
        {
            get
            {
                return AppResources.ChangePin_Label;
            }
        }
        public string ChangePin_submitButton
        {
            get
            {
                return AppResources.ChangePin_submitButton;
            }
        }
        public string ChangePin_oldPin
        {
            get
            {
                return AppResources.ChangePin_oldPin;
            }
        }
        public string ChangePin_newPin
        {
            get
            {
                return AppResources.ChangePin_newPin;
            }
        }
        public string ChangePin_confirmPin
        {
            get
            {
                return AppResources.ChangePin_confirmPin;
            }
        }
        /// <summary>
        /// The resource key names keep the spellings Commision and Commison, and so do these
        /// properties. The later BaseCommission and AddCommission entries spell it with two s's, so
        /// search both forms when editing.
        /// </summary>
        public string CommisionPage_Label
        {
            get
            {
                return AppResources.CommisionPage_Label;
            }
        }
        public string CommisionPage_BaseCommisonButton
        {
            get
            {
                return AppResources.CommisionPage_BaseCommisonButton;
            }
        }
        public string CommisionPage_AdditionalCommisonButton
        {
            get
            {
                return AppResources.CommisionPage_AdditionalCommisonButton;
            }
        }
        /// <summary>
        /// The options screen texts, including its two button captions for changing the PIN and the
        /// language.
        /// </summary>
        public string OptionsPage_Label
        {
            get
            {
                return AppResources.OptionsPage_Label;
            }
        }

        public string OptionsPage_changePinButton
        {
            get
            {
                return AppResources.OptionsPage_changePinButton;
            }
        }
        public string OptionsPage_changeLangButton
        {
            get
            {
                return AppResources.OptionsPage_changeLangButton;
            }
        }
        /// <summary>
        /// The recharge status screen heading and button. Casing is SubmitButton here, with a
        /// capital S.
        /// </summary>
        public string RechargeStatusPage_Label
        {
            get
            {
                return AppResources.RechargeStatusPage_Label;
            }
        }
        public string RechargeStatusPage_SubmitButton
        {
            get
            {
                return AppResources.RechargeStatusPage_SubmitButton;
            }
        }
        /// <summary>
        /// The reports screen heading followed by its three option captions.
        /// ReportsPage_OtherBalance sits higher up in the class.
        /// </summary>
        public string ReportsPage_Label
        {
            get
            {
                return AppResources.ReportsPage_Label;
            }
        }

        public string ReportsPage_StockBalance
        {
            get
            {
                return AppResources.ReportsPage_StockBalance;
            }
        }
        public string ReportsPage_LastTxn
        {
            get
            {
                return AppResources.ReportsPage_LastTxn;
            }
        }
        public string ReportsPage_LastNTxn
        {
            get
            {
                return AppResources.ReportsPage_LastNTxn;
            }
        }
        /// <summary>
        /// The return-stock screen heading and submit text, read straight from their keys.
        /// </summary>
        public string ReturnStockPage_Label
        {
            get {
                return AppResources.ReturnStockPage_Label;
            }
        }
        public string ReturnStockPage_submitButton
        {
            get {
                return AppResources.ReturnStockPage_submitButton;
            }
        }
        
       
       
        /// <summary>
        /// The transfer and withdraw screens each have a heading and a submit caption. Withdraw
        /// uses SubmitButton with a capital S, and transfer uses submitButton.
        /// </summary>
        public string TransferPage_Label
        {
            get
            {
                return AppResources.TransferPage_Label;
            }
        }
        public string TransferPage_submitButton
        {
            get
            {
                return AppResources.TransferPage_submitButton;
            }
        }
        public string WithdrawPage_Label
        {
            get
            {
                return AppResources.WithdrawPage_Label;
            }
        }
        public string WithdrawPage_SubmitButton
        {
            get
            {
                return AppResources.WithdrawPage_SubmitButton;
            }
        }
        /// <summary>
        /// The base commission screen texts. The property for the heading is BaseCommissionLabel,
        /// without an underscore, while its field captions use BaseCommission_ with one.
        /// </summary>
        public string BaseCommissionLabel
        {
            get
            {
                return AppResources.BaseCommissionLabel;
            }
        }
        public string BaseCommission_product
        {
            get
            {
                return AppResources.BaseCommission_product;
            }
        }
        public string BaseCommission_service
        {
            get
            {
                return AppResources.BaseCommission_service;
            }
        }
        public string BaseCommission_submitButton
        {
            get
            {
                return AppResources.BaseCommission_submitButton;
            }
        }
        /// <summary>
        /// The additional commission screen adds a gateway caption that the base commission set
        /// does not have.
        /// </summary>
        public string AddCommissionLabel
        {
            get
            {
                return AppResources.AddCommissionLabel;
            }
        }
        public string AddCommission_product
        {
            get
            {
                return AppResources.AddCommission_product;
            }
        }
        public string AddCommission_service
        {
            get
            {
                return AppResources.AddCommission_service;
            }
        }
        public string AddCommission_gateway
        {
            get
            {
                return AppResources.AddCommission_gateway;
            }
        }
        public string AddCommission_submitButton
        {
            get
            {
                return AppResources.AddCommission_submitButton;
            }
        }
        /// <summary>
        /// The new user screen texts, including the OTP caption, button and placeholder, each a
        /// separate key.
        /// </summary>
        public string NewUserPage_Label
        {
            get
            {
                return AppResources.NewUserPage_Label;
            }
        }
        public string NewUserPage_OtpLabel
        {
            get
            {
                return AppResources.NewUserPage_OtpLabel;
            }
        }
        public string NewUserPage_OtpSubmitButton
        {
            get
            {
                return AppResources.NewUserPage_OtpSubmitButton;
            }
        }
        public string NewUserPage_OtpPlaceholder
        {
            get
            {
                return AppResources.NewUserPage_OtpPlaceholder;
            }
        }
        /// <summary>
        /// The connection values are also stored as localized resources. Each property name differs
        /// in casing from its key, for example ip reads IP. They are returned as separate strings,
        /// and combining them into an address is left to the caller.
        /// </summary>
        public string ip
        {
            get
            {
                return AppResources.IP;
            }
        }
        /// <summary>
        /// The port comes back as text, not a number. A caller that needs an integer must parse it
        /// and handle text that does not parse.
        /// </summary>
        public string port
        {
            get
            {
                return AppResources.PORT;
            }
        }
        /// <summary>
        /// Returned as stored. No check is made that the text is a well-formed address.
        /// </summary>
        public string appVersionUrl
        {
            get
            {
                return AppResources.appVersionUrl;
            }
        }
        /// <summary>
        /// Reads the key URL. The IRIS address has its own key, URLIRIS, and there is a further
        /// IrisURL key lower down, so these are three separate entries.
        /// </summary>
        public string url
        {
            get
            {
                return AppResources.URL;
            }
        }

        public string urlIris
        {
            get
            {
                return AppResources.URLIRIS;
            }
        }
        /// <summary>
        /// Reads the key Network_Code, which has an underscore that the property name lacks.
        /// </summary>
        public string networkCode
        {
            get
            {
                return AppResources.Network_Code;
            }
        }

        /// <summary>
        /// The image properties from here return resource text, presumably file names. No check is
        /// made that the image exists, so a wrong entry only shows up where the image is loaded.
        /// </summary>
        public string rightArrow
        {
            get
            {
                return AppResources.rightArrow;
            }
        }
        public string backgroundImage
        {
            get
            {
                return AppResources.backgroundImage;
            }
        }
        public string logoImage
        {
            get
            {
                return AppResources.logoImage;
            }
        }
        public string VersionLabel
        {
            get
            {
                return AppResources.VersionLabel;
            }
        }


        /// <summary>
        /// The menu image names. Each has a Label_ property lower down with a similar name, such as
        /// Label_Recharge for RechargeImage. This class does not link them, so they must be kept
        /// consistent in the resources.
        /// </summary>
        public string HamburgerImage
        {
            get
            {
                return AppResources.HamburgerImage;
            }
        }
        public string HamburgerName
        {
            get
            {
                return AppResources.HamburgerName;
            }
        }
        public string DashboardImage
        {
            get {
                return AppResources.DashboardImage;
            }
        }
        public string RechargeImage
        {
            get {
                return AppResources.RechargeImage;
            }
        }
        public string BillPayImage
        {
            get {
                return AppResources.BillPayImage;
            }
        }
        public string GiftRechargeImage
        {
            get {
                return AppResources.GiftRechargeImage;
            }
        }
        public string VoucherImage
        {
            get {
                return AppResources.VoucherImage;
            }
        }
        public string RechargeReverseImage
        {
            get {
                return AppResources.RechargeReverseImage;
            }
        }
        public string VasRechargeImage
        {
            get {
                return AppResources.VasRechargeImage;
            }
        }
        public string DTHRechargeImage
        {
            get {
                return AppResources.DTHRechargeImage;
            }
        }
        public string HomeImage
        {
            get {
                return AppResources.HomeImage;
            }
        }
        public string RechargeStatusImage
        {
            get {
                return AppResources.RechargeStatusImage;
            }
        }
        public string CommisCalcImage
        {
            get {
                return AppResources.CommisCalcImage;
            }
        }
        public string TransferImage
        {
            get {
                return AppResources.TransferImage;
            }
        }
        public string WithdrawImage
        {
            get {
                return AppResources.WithdrawImage;
            }
        }
        public string ReturnStockImage
        {
            get {
                return AppResources.ReturnStockImage;
            }
        }
        public string ReportsImage
        {
            get {
                return AppResources.ReportsImage;
            }
        }
        public string OptionsImage
        {
            get {
                return AppResources.OptionsImage;
            }
        }
        public string OtherBalanceImage
        {
            get {
                return AppResources.OtherBalanceImage;
            }
        }
        public string SignoutImage
        {
            get {
                return AppResources.SignoutImage;
            }
        }
        /// <summary>
        /// The popup texts from here on are plain pass-throughs. Titles such as popupAlert and
        /// popupError and the button captions such as popupOk, popupYes and popupNo are separate
        /// keys.
        /// </summary>
        public string popupAlert
        {
            get {
                return AppResources.popupAlert;
            }
        }
        /// <summary>
        /// The download and skip captions are read on the same pattern. popupAppUpgrade further
        /// down holds the message text.
        /// </summary>
        public string AppVersionDownloadButton
        {
            get { return AppResources.AppVersionDownloadButton; }
        }
        public string AppVersionSkipButton
        {
            get { return AppResources.AppVersionSkipButton; }
        }
        public string popupConfirmation
        {
            get {
                return AppResources.popupConfirmation;
            }
        }
        public string popupError
        {
            get {
                return AppResources.popupError;
            }
        }
        public string popupOk
        {
            get {
                return AppResources.popupOk;
            }
        }
        /// <summary>
        /// The duration is returned as text even though the name says minutes. Any caller must
        /// parse it, and nothing here limits its range.
        /// </summary>
        public string sessionExpiryInMinutes
        {
            get
            {
                return AppResources.sessionExpiryInMinutes;
            }
        }
        public string popupYes
        {
            get {
                return AppResources.popupYes;
            }
        }
        public string popupNo
        {
            get {
                return AppResources.popupNo;
            }
        }
        /// <summary>
        /// The popup...Msg properties down to popupConfirmNewPinMsg are the field-specific
        /// messages. Each is its own key, so one field's message can be changed without affecting
        /// another.
        /// </summary>
        public string popupMobilNumMsg
        {
            get {
                return AppResources.popupMobilNumMsg;
            }
        }
        public string TokenExpired
        {
            get { return AppResources.TokenExpired; }
        }
        public string popupAmtMsg
        {
            get {
                return AppResources.popupAmtMsg;
            }
        }
        public string popupGifterMobileNumMsg
        {
            get {
                return AppResources.popupGifterMobileNumMsg;
            }
        }
        public string popupGifterNameMsg
        {
            get {
                return AppResources.popupGifterNameMsg;
            }
        }
        public string popupOtpMsg
        {
            get {
                return AppResources.popupOtpMsg;
            }
        }
        public string popupPinMsg
        {
            get {
                return AppResources.popupPinMsg;
            }
        }
        public string popupTxnidMsg
        {
            get {
                return AppResources.popupTxnidMsg;
            }
        }
        public string popupProductMsg
        {
            get {
                return AppResources.popupProductMsg;
            }
        }

        public string popupIRISOffersMsg
        {
            get {
                return AppResources.popupIRISOffersMsg;
            }
        }
        public string popupSubProductMsg
        {
            get {
                return AppResources.popupSubProductMsg;
            }
        }
        /// <summary>
        /// There are three confirmation texts, for VAS, for recharge and a general one further
        /// down. Which one is shown is decided by the caller, not here.
        /// </summary>
        public string popupConfirmTxnMsgVAS
        {
            get {
                return AppResources.popupConfirmTxnMsgVAS;
            }
        }
        public string popupConfirmTxnMsgRecharge
        {
            get {
                return AppResources.popupConfirmTxnMsgRecharge;
            }
        }
       
       
       
        public string popupServiceMsg
        {
            get {
                return AppResources.popupServiceMsg;
            }
        }
        public string popupOldPinMsg
        {
            get {
                return AppResources.popupOldPinMsg;
            }
        }
        public string popupNewPinMsg
        {
            get {
                return AppResources.popupNewPinMsg;
            }
        }
        public string popupConfirmNewPinMsg
        {
            get {
                return AppResources.popupConfirmNewPinMsg;
            }
        }
        public string popupConfirmTxnMsg
        {
            get {
                return AppResources.popupConfirmTxnMsg;
            }
        }
        /// <summary>
        /// The property and key keep the spelling Interent. The server-unreachable and
        /// request-failed messages below are separate keys.
        /// </summary>
        public string popupNoInterntMsg
        {
            get
            { 
            return AppResources.popupNoInterntMsg;
            }
        }
        public string popupServerNotReachableMsg
        {
            get {
                return AppResources.popupServerNotReachableMsg;
            }
        }
        public string popupServerReqFailed
        {
            get { return AppResources.popupServerReqFailed; }
        }
        public string popupResponse
        {
            get
            {
                return AppResources.popupResponse;
            }
        }
        public string CommissionTag
        {
            get
            {
                return AppResources.CommissionTag;
            }
        }

        public string popupErrorResponse
        {
            get
            {
                return AppResources.popupErrorResponse;
            }
        }
        /// <summary>
        /// Converted with bool.Parse on every read. "true" and " False " give true and false,
        /// because case and surrounding spaces are ignored. "yes", "1" or an empty entry throws a
        /// FormatException, and null throws ArgumentNullException, at the point where the property
        /// is read.
        /// </summary>
        public bool popupConfirmTxnReq
        {
            get
            {
                return bool.Parse(AppResources.popupConfirmTxnReq);
            }
        }
        /// <summary>
        /// Same bool.Parse conversion and failure cases as popupConfirmTxnReq. A misspelled
        /// resource value throws instead of defaulting to false.
        /// </summary>
        public bool IrisOffersAllowed
        {
            get {
                return bool.Parse(AppResources.IrisOffersAllowed);
            }
        }

        /// <summary>
        /// The Iris settings are all returned as raw strings, including the port and timeout. A
        /// caller using them as numbers must parse them.
        /// </summary>
        public string IrisURL
        {
            get
            {
                return AppResources.IrisURL;
            }
        }
        public string IrisIP
        {
            get
            {
                return AppResources.IrisIP;
            }
        }
        public string IrisPort
        {
            get
            {
                return AppResources.IrisPort;
            }
        }
        public string IrisChannelName
        {
            get
            {
                return AppResources.IrisChannelName;
            }
        }
        public string IrisNetworkPrefix
        {
            get
            {
                return AppResources.IrisNetworkPrefix;
            }
        }
        public string IrisUsername
        {
            get
            {
                return AppResources.IrisUsername;
            }
        }
        public string IrisPassword
        {
            get
            {
                return AppResources.IrisPassword;
            }
        }
        /// <summary>
        /// The timeout is text, and no unit is stated or applied here. Any conversion is up to the
        /// caller.
        /// </summary>
        public string IrisTimeout
        {
            get
            {
                return AppResources.IrisTimeout;
            }
        }

        /// <summary>
        /// A catch-all message, separate from popupErrorResponse and popupServerReqFailed, so each
        /// failure can have its own wording.
        /// </summary>
        public string popupGeneralError
        {
            get
            {
                return AppResources.popupGeneralError;
            }
        }


        public string popupAppUpgrade
        {
            get {
                return AppResources.popupAppUpgrade;
            }
        }

        /// <summary>
        /// The Label_ properties are the menu captions. Label_RechargStatus and Label_CommisionCalc
        /// keep those spellings in both the property and the key.
        /// </summary>
        public string Label_Recharge
        {
            get
            {
                return AppResources.Label_Recharge;
            }
        }
        public string Label_BillPay
        {
            get
            {
                return AppResources.Label_BillPay;
            }
        }
        public string Label_GiftRecharge
        {
            get
            {
                return AppResources.Label_GiftRecharge;
            }
        }
        public string Label_Voucher
        {
            get
            {
                return AppResources.Label_Voucher;
            }
        }
        public string Label_RechargeReverse
        {
            get
            {
                return AppResources.Label_RechargeReverse;
            }
        }
        public string Label_VasRecharge
        {
            get
            {
                return AppResources.Label_VasRecharge;
            }
        }
        public string Label_DTHRecharge
        {
            get
            {
                return AppResources.Label_DTHRecharge;
            }
        }
        public string Label_Home
        {
            get
            {
                return AppResources.Label_Home;
            }
        }
        public string Label_RechargStatus
        {
            get
            {
                return AppResources.Label_RechargStatus;
            }
        }
        public string Label_CommisionCalc
        {
            get
            {
                return AppResources.Label_CommisionCalc;
            }
        }
        public string Label_Transfer
        {
            get
            {
                return AppResources.Label_Transfer;
            }
        }
        public string Label_Withdraw
        {
            get
            {
                return AppResources.Label_Withdraw;
            }
        }
        public string Label_ReturnStock
        {
            get
            {
                return AppResources.Label_ReturnStock;
            }
        }
        public string Label_Reports
        {
            get
            {
                return AppResources.Label_Reports;
            }
        }
        public string Label_Options
        {
            get
            {
                return AppResources.Label_Options;
            }
        }
        public string Label_Signout
        {
            get
            {
                return AppResources.Label_Signout;
            }
        }
        /// <summary>
        /// Label_Version, VersionLabel above and AppVersion below are three separate keys. None of
        /// them is derived from another or from the installed package.
        /// </summary>
        public string Label_Version
        {
            get
            {
                return AppResources.Label_Version;
            }
        }
        public string AppVersion
        {
            get
            {
                return AppResources.AppVersion;
            }
        }
        /// <summary>
        /// These are three separate texts for denied storage access, denied phone access and a
        /// general denial. Choosing which one to show is left to the caller.
        /// </summary>
        public string AccessStorageDenied
        {
            get { return AppResources.AccessStorageDenied; }
        }
        public string AccessPhoneDenied
        {
            get { return AppResources.AccessPhoneDenied; }
        }
        public string AccessDeniedMsg
        {
            get { return AppResources.AccessDeniedMsg; }
        }
        /// <summary>
        /// The Category_ properties come in Dashboard and SideMenu pairs for each account type. The
        /// text is returned unparsed, so any splitting or matching of page names happens in the
        /// caller.
        /// </summary>
        public string Category_Dashboard_Pages
        {
            get { return AppResources.Category_Dashboard_Pages; }
        }
        public string Category_SideMenu_Pages
        {
            get { return AppResources.Category_SideMenu_Pages; }
        }
        public string Category_Dashboard_SubDist_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist_Pages; }
        }
        public string Category_SideMenu_SubDist_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist_Pages; }
        }
        public string Category_Dashboard_SubDist2_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist2_Pages; }
        }
        public string Category_SideMenu_SubDist2_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist2_Pages; }
        }
        public string Category_Dashboard_SubDist3_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist3_Pages; }
        }
        public string Category_SideMenu_SubDist3_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist3_Pages; }
        }
        public string Category_Dashboard_SubDist4_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist4_Pages; }
        }
        public string Category_SideMenu_SubDist4_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist4_Pages; }
        }
        public string Category_Dashboard_SubDist5_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist5_Pages; }
        }
        public string Category_SideMenu_SubDist5_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist5_Pages; }
        }
        public string Category_Dashboard_SubDist6_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist6_Pages; }
        }
        public string Category_SideMenu_SubDist6_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist6_Pages; }
        }
        public string Category_Dashboard_SubDist7_Pages
        {
            get { return AppResources.Category_Dashboard_SubDist7_Pages; }
        }
        public string Category_SideMenu_SubDist7_Pages
        {
            get { return AppResources.Category_SideMenu_SubDist7_Pages; }
        }
        /// <summary>
        /// The DistPos, IvrPos, Retailer and Dist pairs follow the same rule as the numbered
        /// SubDist pairs. Only the key differs.
        /// </summary>
        public string Category_Dashboard_DistPos_Pages
        {
            get { return AppResources.Category_Dashboard_DistPos_Pages; }
        }
        public string Category_SideMenu_DistPos_Pages
        {
            get { return AppResources.Category_SideMenu_DistPos_Pages; }
        }

        public string Category_Dashboard_IvrPos_Pages
        {
            get { return AppResources.Category_Dashboard_IvrPos_Pages; }
        }
        public string Category_SideMenu_IvrPos_Pages
        {
            get { return AppResources.Category_SideMenu_IvrPos_Pages; }
        }

        public string Category_SideMenu_Retailer_Pages
        {
            get { return AppResources.Category_SideMenu_Retailer_Pages; }
        }
        public string Category_Dashboard_Retailer_Pages
        {
            get { return AppResources.Category_Dashboard_Retailer_Pages; }
        }

        public string Category_Dashboard_Dist_Pages {
            get { return AppResources.Category_Dashboard_Dist_Pages; }
        }
        public string Category_SideMenu_Dist_Pages
        {
            get { return AppResources.Category_SideMenu_Dist_Pages; }
        }
        /// <summary>
        /// The last caption in the class, returned as stored like the others.
        /// </summary>
        public string ChangeLang_Label
        {
            get { return AppResources.ChangeLang_Label; }
        }
        
    }
}
