/*
 * Tests the field validation rules through a small form holding one value, and the login view
 * model's form validation. Check builds a rule over the form's Value for each input and returns
 * one pass or fail per input in order, so each expected array lines up with the listed values. The
 * login test shows errors gathered per field, with focus requested only on the first failing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Ixnovik.Core;
using Ixnovik.Core.Validations;
using Ixnovik.Tests.DataModel;
using Xunit;

namespace Ixnovik.Tests.Core
{
    [Collection("Database")]
    public class ValidationTests
    {
        public ValidationTests(Database database)
        {
            CoreHost.Start();
        }

        /// <summary>
        /// Minimal IFormValidate whose Value property the rules point at; Errors is left unset.
        /// </summary>
        class Form : IFormValidate
        {
            public Dictionary<string, ValidationItem> Errors { get; set; }
            public object Value { get; set; }
        }

        /// <summary>
        /// The rule factory receives an expression reading form.Value, so each value gets its own
        /// form and its own rule instance.
        /// </summary>
        static bool[] Check(Func<Expression<Func<object>>, BaseValidation> rule, params object[] values)
        {
            return values.Select(value => {
                var form = new Form { Value = value };
                return rule(() => form.Value).Validate(form);
            }).ToArray();
        }

        [Fact]
        public void Cnpj_and_zip_code_accept_their_formats_and_refuse_others_an_empty_one_only_when_filled_is_asked()
        {
            Assert.Equal(new[] { true, true, false, false, false },
                Check(p => new CNPJValidation(p), "11.222.333/0001-81", "11222333000181", "11.222.333/0001-82", "1122233300018", ""));
            // With WhenFilled an empty string passes, while a filled value that differs from the
            // valid one in its last digit still fails.
            Assert.Equal(new[] { true, false }, Check(p => new CNPJValidation(p) { WhenFilled = true }, "", "11.222.333/0001-80"));
            // The zip rule takes eight digits with or without a hyphen after the fifth; a short
            // value, a hyphen elsewhere or a leading space fail.
            Assert.Equal(new[] { true, true, false, false, false },
                Check(p => new ZipCodeValidation(p), "13015-904", "13015904", "13015-90", "1301-5904", " 13015904"));
            Assert.Equal(new[] { true, false }, Check(p => new ZipCodeValidation(p) { WhenFilled = true }, "", "130"));
        }

        [Fact]
        public void Email_date_and_number_accept_what_is_filled_in_right()
        {
            Assert.Equal(new[] { true, true, false, false, false, false, false },
                Check(p => new EmailValidation(p), "ana@example.com", "ana.souza+crm@mail.example.com.br", "ana@example", "ana example@x.com", "ana@@example.com", "", null));
            Assert.False(EmailValidation.IsValid("ana@example.com."));
            Assert.Equal(new[] { true, false }, Check(p => new DateTimeValidation(p), DateTime.Now.AddHours(1), DateTime.Now.AddHours(-1)));
            // The number rule passes positive values and fails zero, for both int and decimal.
            Assert.Equal(new[] { true, false, true, false }, Check(p => new NumberValidation(p), 3, 0, 2.5m, 0m));
        }

        [Fact]
        public void FormValidation_collects_the_errors_of_the_login_form_and_focuses_the_first()
        {
            // The e-mail lacks a domain suffix, as "ana@example" does in the rule test, so both
            // fields fail, and only the first, Email, requests focus.
            var login = new LoginViewModel { Email = "Ana@Example" };
            login.Login.Execute(null);
            Assert.Equal(new[] { "Email", "Password" }, login.Errors.Keys);
            Assert.Equal(("Invalid e-mail address.", true), (login.Errors["Email"].ErrorMessage, login.Errors["Email"].RequestFocus));
            Assert.Equal(("Required field.", false), (login.Errors["Password"].ErrorMessage, login.Errors["Password"].RequestFocus));

            // Once the e-mail is valid, the password error is the only one left and takes the
            // focus.
            login.Email = "ana@example.com";
            login.Login.Execute(null);
            Assert.Equal("Password", Assert.Single(login.Errors).Key);
            Assert.True(login.Errors["Password"].RequestFocus);
        }
    }
}
