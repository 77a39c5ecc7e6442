/*
 * Keeps an Entry's text numeric and exposes, through a read-only bindable property, whether the
 * current text parses as a long. On each TextChanged the handler sets IsValid. If the text is
 * within MaxLength, it then writes the text back, either unchanged or with every non-digit
 * character removed. MaxLength is taken from the Type key and AppResources in the same way as in
 * MaxLengthValidator. The handler is added on attach and removed on detach.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using dorsario._1.LocaleFiles;

namespace dorsario._1.Behaviors
{
    /// <summary>
    /// Accepts only text that parses as a long, and removes the characters that are not digits
    /// when it does not parse.
    /// </summary>
    public class NumberValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// The key is private, so only this class can set IsValid, while bindings can still read it
        /// through the public IsValidProperty.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey =
            BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(NumberValidatorBehavior), false);

        public static readonly BindableProperty TypeProperty =
           BindableProperty.Create("Type", typeof(string), typeof(MaxLengthValidator), "Default");

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        public string Type
        {
            get { return (string)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        public int MaxLength
        {
            get
            {
                // If Type matches none of the keys below, the limit stays at 20.
                int fieldMaxLength = 20;
                if (Type.Equals("Mobile"))
                {
                    fieldMaxLength = Convert.ToInt32(AppResources.Maxlength_Mobile);
                }
                else if (Type.Equals("Pin"))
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
            // Assigning MaxLength stores no number: it resets Type to "Default".
            set { SetValue(TypeProperty, "Default"); }
        }
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
        }

        void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsValid = true;
            long res;
            // long.TryParse gives false for null or empty text, so cleared text counts as invalid.
            // With the default integer style, a leading sign or surrounding spaces still parse:
            // "-5" is valid and is written back with its minus sign.
            IsValid = long.TryParse(e.NewTextValue, out res);

            // Writing the stripped text back raises TextChanged again. Stripped digits then parse,
            // and text that strips to "" fails the empty check, so the handler runs again only
            // once.
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                // This branch runs only within the length limit; text over MaxLength is left as it
                // is, so this behavior does not cap length by itself. For "1a2", the "a" is dropped
                // and "12" is written back.
                if (!(e.NewTextValue.Length > MaxLength))
                {
                    ((Entry)sender).Text = IsValid ? e.NewTextValue : Regex.Replace(e.NewTextValue, "[^0-9]", "");
                }
            }
        }
        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
        }

    }
}
