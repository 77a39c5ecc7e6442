/*
 * Caps an Entry's text at a length chosen by the Type key. OnAttachedTo subscribes to TextChanged,
 * and on each change the handler reads MaxLength again, whose getter maps Type to a number parsed
 * from AppResources. OnDetachingFrom removes the same handler, so attach and detach must happen in
 * pairs.
 */
using System;
using Xamarin.Forms;
using dorsario._1.LocaleFiles;

namespace dorsario._1.Behaviors
{
    public class MaxLengthValidator : Behavior<Entry>
    {
        /// <summary>
        /// Type defaults to "Default", so an Entry with no Type set takes its limit from
        /// Maxlength_Default.
        /// </summary>
        public static readonly BindableProperty TypeProperty =
           BindableProperty.Create("Type", typeof(string), typeof(MaxLengthValidator), "Default");

         public string Type
        {
            get { return (string)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public int MaxLength
        {
            get {
                // If Type matches none of the keys below, the limit stays at 20.
                int fieldMaxLength=20;
                if (Type.Equals("Mobile"))
                {
                    // Convert.ToInt32 parses the resource string each time the getter runs, so a
                    // non-numeric resource value throws FormatException here.
                    fieldMaxLength =Convert.ToInt32(AppResources.Maxlength_Mobile);
                }
                else if(Type.Equals("Pin"))
                {
                    fieldMaxLength = Convert.ToInt32(AppResources.Maxlength_Pin);
                }
                else if (Type.Equals("TxnId"))
                {
                    fieldMaxLength = Convert.ToInt32(AppResources.Maxlength_TxnId);
                }
                else if (Type.Equals("Amt"))
                {
                    fieldMaxLength = Convert.ToInt32(AppResources.Maxlength_Amt);
                }
                else if (Type.Equals("Otp"))
                {
                    fieldMaxLength = Convert.ToInt32(AppResources.Maxlength_Otp);
                }
                else if (Type.Equals("Default"))
                {
                    fieldMaxLength = Convert.ToInt32(AppResources.Maxlength_Default);
                }
                return fieldMaxLength;
            }
            // Assigning MaxLength stores no number: it sets Type back to "Default", so the limit
            // then comes from Maxlength_Default.
            set { SetValue(TypeProperty, "Default"); }
        }

        protected override void OnAttachedTo(Entry bindable)
          {
              // The handler is attached per Entry and must be removed in OnDetachingFrom, or the
              // Entry keeps a reference to this behavior.
              bindable.TextChanged += bindable_TextChanged;
          }
       
          void bindable_TextChanged(object sender, TextChangedEventArgs e)
          {
            // Text longer than MaxLength is cut back to the first MaxLength characters. With
            // MaxLength 10, pasting 12 characters keeps the first 10. Setting Text raises
            // TextChanged again, but the shorter text then passes the check. Null text (a cleared
            // binding) is left alone.
            if (!string.IsNullOrEmpty(e.NewTextValue)) {
                if(e.NewTextValue.Length > MaxLength)
                 ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
            }
          }
       
          protected override void OnDetachingFrom(Entry bindable)
          {
              bindable.TextChanged -= bindable_TextChanged; ;
          }
    }
}
