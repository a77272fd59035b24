/*
 * Holds constant HTML and CSS fragments for a receipt sent by email, with brace placeholders such
 * as {product_name} that other code must replace with text. The smaller fragments share
 * placeholder names with slots in larger ones: ProductDiscountLine with {product_discount} in
 * ProductLine, TaxGroup rows with {tax_groups} in Taxes, and PaymentInfo, Taxes and HeaderLine
 * with {payment_info}, {taxes} and the header text in HtmlContent. ShortHtmlContentWithImage is a
 * separate outer page that shows the receipt as one embedded image. All members are const strings,
 * so they are compiled into any referencing assembly, which must be rebuilt to pick up a change.
 */
namespace AltaLia.EReceipt.Models
{
    /// <summary>
    /// Consts are static, so callers read them through the type name without creating an instance.
    /// </summary>
    public class ReceiptHtmlTemplateModel
    {
        /// <summary>
        /// A &lt;style&gt; block for the receipt-view__image classes used in HtmlContent. Font size
        /// scales linearly with viewport width: 10px + 2 * ((100vw - 320px) / 1280) gives 10px at
        /// 320px wide, 11px at 960px since (960 - 320) / 1280 = 0.5, and 12px at 1600px;
        /// line-height follows the same line from 12px to 14px, and the formula keeps going below
        /// 320px and above 1600px. Inside an @ string a double quote is written twice, as in
        /// ""Formular"". The -webkit-, -ms- and -o- lines repeat each rule for older engines.
        /// </summary>
        public const string Styles = @" <style>
        .receipt-view__image {
            display: -webkit-box;
            display: -ms-flexbox;
            display: flex;
            -webkit-box-pack: center;
            -ms-flex-pack: center;
            justify-content: center;
            font-family: ""Formular"", sans-serif;
            font-weight: 400;
            font-size: calc(10px + (12 - 10) * ((100vw - 320px) / (1600 - 320)));
            line-height: calc(12px + (14 - 12) * ((100vw - 320px) / (1600 - 320)));
            display: -webkit-box;
            display: -ms-flexbox;
            display: flex;
            -webkit-box-pack: center;
            -ms-flex-pack: center;
            justify-content: center;
        }

            .receipt-view__image .info-block__subtitle {
                color: #9898A4;
                margin: 0 0 20px 0;
            }

            .receipt-view__image .info-block__image {
                display: -webkit-box;
                display: -ms-flexbox;
                display: flex;
                -webkit-box-orient: vertical;
                -webkit-box-direction: normal;
                -ms-flex-direction: column;
                flex-direction: column;
                padding: 30px 20px 50px;
            }
            .receipt-view__image .info-block .receipt-image {
                /*background: $bg-grey;*/
                background: -o-linear-gradient(45deg, #d9e0e4, #ebf2f6);
                background: linear-gradient(45deg, #d9e0e4, #ebf2f6);
                -webkit-box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);
                box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);
                position: relative;
                -webkit-transition: .3s ease-in;
                -o-transition: .3s ease-in;
                transition: .3s ease-in;
                max-width: 330px;
            }

            .receipt-view__image .info-block .receipt-image__header,
            .receipt-view__image .info-block .receipt-image__footer {
                display: -webkit-box;
                display: -ms-flexbox;
                display: flex;
                -webkit-box-orient: vertical;
                -webkit-box-direction: normal;
                -ms-flex-direction: column;
                flex-direction: column;
                -webkit-box-align: center;
                -ms-flex-align: center;
                align-items: center;
                font-weight: 700;
                text-transform: uppercase;
            }
            .receipt-view__image .info-block .receipt-image__body p {
                text-align: center;
            }

            .receipt-view__image .info-block .receipt-image__body .info-row {
                display: -webkit-box;
                display: -ms-flexbox;
                display: flex;
                -webkit-box-pack: justify;
                -ms-flex-pack: justify;
                justify-content: space-between;
            }

                .receipt-view__image .info-block .receipt-image__body .info-row span {
                    margin: 0 -40px 0 0;
                }

                .receipt-view__image .info-block .receipt-image__body .info-row p {
                    overflow: hidden;
                    -o-text-overflow: ellipsis;
                    text-overflow: ellipsis;
                    white-space: nowrap;
                    max-width: 50%;
                }
            </style>";


        /// <summary>
        /// One sale item: the name on its own row, then quantity X price on the left and the line
        /// total with {group_symbol} on the right. {product_discount} must be replaced by a
        /// ProductDiscountLine fragment or by an empty string, or the braces show on the receipt.
        /// The closing empty div adds 5px of spacing above and below before the next item.
        /// </summary>
        public const string ProductLine = @"
                    <div style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                        <p style=""text-align: start;overflow: hidden;text-overflow: ellipsis;white-space: nowrap;width: 100%;margin: 0;"">{product_name}: </p>
                    </div>
                    <div style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                        <p style=""text-align: start;width: 50%;margin: 0;"">{product_quantity} X {product_price}</p>
                        <p style=""text-align: end;width: 50%;margin: 0;"">{product_full_price} {group_symbol}</p>
                    </div>
                    {product_discount}
                    <div style=""width: 100%;margin: 5px 0;""></div>";

        /// <summary>
        /// Discount row labelled Знижка. The minus sign is part of the markup, as in the
        /// -{discount} row of HtmlContent, so {product_discount_value} takes a positive amount:
        /// 5.00 renders as -5.00, while -5.00 would render as --5.00. It has its own
        /// {group_symbol}, so if it is inserted into ProductLine after that slot was replaced
        /// there, it needs its own replacement.
        /// </summary>
        public const string ProductDiscountLine = @"
                    <div style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                        <p style=""text-align: start;overflow: hidden;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Знижка: </p>
                        <p style=""text-align: end;overflow: hidden;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">-{product_discount_value} {group_symbol}</p>
                    </div>";

        /// <summary>
        /// VAT block headed ПДВ with a {tax_groups} slot for TaxGroup rows placed one after
        /// another; an empty string leaves just the heading.
        /// </summary>
        public const string Taxes = @"
                    <div>
                        <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 100%;margin: 0;"">ПДВ: </p>
                        {tax_groups}
                    </div>";

        /// <summary>
        /// One tax row: {group_symbol} on the left and {group_tax_sum} on the right. Its
        /// justify-content value has no visible effect because both paragraphs are 50% wide and
        /// leave no free space.
        /// </summary>
        public const string TaxGroup = @"
                        <div class=""info-row"" style=""display: flex;justify-content: center;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                            <p style=""text-align: start;width: 50%;margin: 0;""> {group_symbol}</p>
                            <p style=""text-align: end;width: 50%;margin: 0;"">{group_tax_sum}</p>
                        </div>";

        /// <summary>
        /// One centred, full-width text row filled through {header_line}.
        /// </summary>
        public const string HeaderLine = @"
                        <div class=""info-row"" style=""display: flex;"">
                            <p style=""text-align:center;width: 100%;margin: 0;"">{header_line}</p>
                        </div>";

        /// <summary>
        /// One payment row: {payment_type} with a colon on the left and {payment_sum} on the right.
        /// Both paragraphs ask for 100% width in a flex row, so they shrink to share it, and long
        /// text is cut with an ellipsis by nowrap and overflow hidden.
        /// </summary>
        public const string PaymentInfo = @"
                        <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                            <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 100%;margin: 0;"">{payment_type}:</p>
                            <p style=""text-align: end;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 100%;margin: 0;"">{payment_sum}</p>
                        </div>";

        /// <summary>
        /// Full receipt page: a subtitle linking to the receipt on the State Tax Service of Ukraine
        /// site through {receipt_num} and {receipt_link}, the header, date, manager and cashier
        /// rows, items in {receipt_bodies}, discount, total, {taxes}, {payment_info}, date and
        /// time, {receipt_tin} with {FN}, footer lines and a thank-you line. {date} appears twice
        /// and {asterisk_separator} three times, so every occurrence must be replaced, as
        /// String.Replace does. {header_lines_align} and {footer_lines_align} sit inside a style
        /// attribute right before overflow:, so each needs a full declaration ending in a
        /// semicolon, such as text-align: center;, or an empty string.
        /// </summary>
        public const string HtmlContent = @" 
            <div class=""receipt-view__image"" style=""display: flex;justify-content: center;font-family: sans-serif;font-weight: 400;font-size: calc(10px + (12 - 10) * ((100vw - 320px) / (1600 - 320)));line-height: calc(12px + (14 - 12) * ((100vw - 320px) / (1600 - 320)));-webkit-box-pack: center;-ms-flex-pack: center;"">
                <div class=""info-block"">
                    <div class=""info-block__subtitle"" style=""color: #9898A4; margin: 0 0 20px 0;"">
                        Також ви можете переглянути даний чек ({receipt_num}) на офіційному сайті Державної податкової служби України за посиланням натиснувши 
                        <a href=""{receipt_link}"">сюди</a>
                    </div>
                    <div class=""info-block__image receipt-image"" style=""padding: 30px 20px 50px;background: linear-gradient(45deg,#d9e0e4,#ebf2f6);max-width: 330px;-webkit-box-orient: vertical;-webkit-box-direction: normal;-ms-flex-direction: column;-webkit-box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);position: relative;-webkit-transition: .3s ease-in;-o-transition: .3s ease-in;transition: .3s ease-in;"">
                        <div class=""receipt-image__header"" style=""text-align: center;font-weight: 700;text-transform: uppercase;"">    
                        <p style=""font-size: 1.4em;letter-spacing: 2px;overflow: hidden; white-space: nowrap;height: 1.4em;"">{asterisk_separator}</p>
                            <p>{receipt_type}</p>    
                            <p style=""{header_lines_align}overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 100%;margin: 0;"">{header_lines}</p>  
                            <p style=""font-size: 1.4em;letter-spacing: 2px;overflow: hidden; white-space: nowrap;height: 1.4em;"">{asterisk_separator}</p>
                        </div>
                        <div class=""receipt-image__body"">
                            <div class=""info-row"" style=""margin: 20px 0 0 0; display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Дата: </p>
                                <p style=""text-align: end;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">{date}</p>
                            </div>
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Менеджер :</p>
                                <p style=""text-align: end;width: 50%;margin: 0;"">{manager}</p>
                            </div>
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Касир: </p>
                                <p style=""text-align: end;width: 50%;margin: 0;"">{cashier}</p>
                            </div>
                            <p style=""text-align: center;font-size: 1.6em;letter-spacing: 2px;overflow: hidden; white-space: nowrap;height: 1.6em;color: lightgrey;"">{dash_separator}</p>
                            {receipt_bodies}
                            <p style=""text-align: center;font-size: 1.6em;letter-spacing: 2px;overflow: hidden; white-space: nowrap;height: 1.6em;color: lightgrey;"">{dash_separator}</p>
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Знижка: </p>
                                <p style=""text-align: end;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">-{discount}</p>
                            </div>                            
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Сума: </p>
                                <p style=""text-align: end;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">{total_sum}</p>
                            </div>
                            {taxes}
                            <br>
                            {payment_info}                            
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">Дата\час: </p>
                                <p style=""text-align: end;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">{date}\{time}</p>
                            </div>
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""text-align: start;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">{receipt_tin}</p>
                                <p style=""text-align: end;overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 50%;margin: 0;"">ФН {FN}</p>
                            </div>
                            <div class=""info-row"" style=""display: flex;justify-content: space-between;-webkit-box-pack: justify;-ms-flex-pack: justify;"">
                                <p style=""{footer_lines_align}overflow: hidden;-o-text-overflow: ellipsis;text-overflow: ellipsis;white-space: nowrap;width: 100%;margin: 0;"">{footer_lines}</p>
                            </div>
                        </div>
                        <div class=""receipt-image__footer"" style=""text-align: center;font-weight: 700;text-transform: uppercase;"">
                            <p style=""font-size: 1.4em;letter-spacing: 2px;overflow: hidden; white-space: nowrap;height: 1.4em;"">{asterisk_separator}</p>
                            <p>Дякуємо за покупку!</p>
                        </div>
                    </div>
                </div>
            </div>";
        
        /// <summary>
        /// Short page: the same tax-service subtitle, then the whole receipt as one image scaled to
        /// the box width, with no gradient background. The src uses the cid: scheme, so {img_src}
        /// must match the Content-ID of an image part attached to the same email, without the cid:
        /// prefix, or the image will not load. {receipt_num} appears twice, in the subtitle and as
        /// the alt text shown when the image is missing.
        /// </summary>
        public const string ShortHtmlContentWithImage = @"
            <div class=""receipt-view__image"" style=""display: flex;justify-content: center;font-family: sans-serif;font-weight: 400;font-size: calc(10px + (12 - 10) * ((100vw - 320px) / (1600 - 320)));line-height: calc(12px + (14 - 12) * ((100vw - 320px) / (1600 - 320)));-webkit-box-pack: center;-ms-flex-pack: center;"">
                <div class=""info-block"">
                    <div class=""info-block__subtitle"" style=""color: #9898A4; margin: 0 0 20px 0;"">
                        Також ви можете переглянути даний чек ({receipt_num}) на офіційному сайті Державної податкової служби України за посиланням натиснувши 
                        <a href=""{receipt_link}"">сюди</a>
                    </div>
                    <div class=""info-block__image receipt-image"" style=""padding: 30px 20px 50px;max-width: 330px;-webkit-box-orient: vertical;-webkit-box-direction: normal;-ms-flex-direction: column;-webkit-box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);box-shadow: 0 0 5px rgba(20, 20, 20, 0.1);position: relative;-webkit-transition: .3s ease-in;-o-transition: .3s ease-in;transition: .3s ease-in;"">
                        <img style=""width: 100%"" src=""cid:{img_src}"" alt=""{receipt_num}"" />
                    </div>
                </div>
            </div>";
    }
}
