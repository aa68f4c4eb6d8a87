/*
 * Handles a "#TYPE#body" text protocol over TCP and answers each line back through the
 * connection's WialonReceiver. SupportData recognises such a buffer, GetReceiver swaps a plain TCP
 * receiver for a WialonReceiver, and OnData splits each delivered buffer into lines and acts on
 * the type before the second '#'. Login, position, ping, batch and user-message lines get an
 * acknowledgement line written straight to the socket. A card transfer spans several lines. An IT
 * line resets the receiver's FileData and records the block count and card number, and each T line
 * appends the raw bytes that follow its header. The block whose index reaches the count makes the
 * collected bytes get parsed as XML and stored as a card and card-data row. The IT line therefore
 * sets up the receiver state that the following T lines read.
 */
using Selriren.Base.Server; 
using Selriren.Zalvinia.TachoData.TachoTerminal;
using Selriren.Zalvinia.TachoDataService.DataModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace WialonIPS
{
    /// <summary>
    /// Keeps no per-connection state of its own; that lives on the WialonReceiver handed in with
    /// each call, and GetReceiver gives every new receiver this same device instance.
    /// </summary>
    public class WialonDevice : IReceiverDevice
    {
        /// <summary>
        /// Its level comes from the application's configuration under the name "Wialon" and decides
        /// whether received text and batch replies are traced.
        /// </summary>
        readonly TraceSwitch _traceSwitch = new TraceSwitch("Wialon", "Wialon device");

        /// <summary>
        /// Read only when the last card block arrives, to check database availability and to build
        /// the data context from Manager.Server.
        /// </summary>
        public TerminalManager Manager { get; set; }

        /// <summary>
        /// Accepts a buffer only if, read as ASCII, it starts with '#', has another '#' at index 2,
        /// 3 or 4, and ends with '\n'. So type names of one to three letters pass: in "#SD#...\r\n"
        /// the second '#' is at index 3. An empty buffer decodes to an empty string and is
        /// rejected, and so is a lone "#".
        /// </summary>
        public bool SupportData(byte[] data)
        {
            var ascii = Encoding.ASCII.GetString(data);
            if (string.IsNullOrEmpty(ascii))
                return false;
            if (ascii[0] != '#')
                return false;
            if (!ascii.Skip(2).Take(3).Contains('#'))
                return false;

            return ascii[ascii.Length - 1] == '\n';
        }
        /// <summary>
        /// Returns null when the Tag isn't a WialonReceiver, the data is null or empty, no lines
        /// remain after splitting, or the last card block has been handled; otherwise it returns
        /// the result list. Replies are sent as each line is handled, so earlier lines in a buffer
        /// stay answered even if a later line ends processing or throws.
        /// </summary>
        public List<IMessage> OnData(ReceiveDataEventArgs args)
        {
            // The receiver is needed both for sending replies and for the card-transfer fields
            // kept between calls.
            if (!(args.Tag is WialonReceiver receiver))
            {
                return null;
            }
            if (args.Data == null)
            {
                return null;
            }
            // ASCII decoding turns each byte into exactly one character, with bytes above 127
            // becoming '?'. So character offsets in ascii equal byte offsets in args.Data, and the
            // T case relies on this to copy binary blocks out of args.Data.
            var ascii = Encoding.ASCII.GetString(args.Data);
            if (string.IsNullOrEmpty(ascii))
            {
                return null;
            }
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "Data received", _traceSwitch.DisplayName);
            Trace.WriteLineIf(_traceSwitch.TraceInfo, ascii, _traceSwitch.DisplayName);
            // Splitting on both CR and LF with empties removed leaves no blank line between "\r\n"
            // pairs. Any CR or LF bytes inside a binary T block cut it into false lines as well,
            // which the T case repairs.
            var messages = ascii.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            if (messages.Length < 1)
            {
                return null;
            }
            var result = new List<IMessage>();
            for (int i = 0; i < messages.Length; i++)
            {
                // "#SD#body" split on '#' with empties removed gives ["SD", "body"], since the
                // leading '#' leaves no empty first item. A body holding another '#' is split
                // further, and only the part before it is read. A line with fewer than two parts
                // is skipped without reply unless it is exactly "#P#".
                var message_sub = messages[i].Split(new[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                // A ping ("#P#") has no body.
                if (message_sub.Length >= 2 || messages[i] == "#P#")
                {

                    var message_type = message_sub[0];
                    // A type matching no case falls through the switch and gets no reply.
                    switch (message_type)
                    {
                        // The body is split on ';', and only two layouts are handled: two fields
                        // (imei;password) or four fields with the imei and password second and
                        // third. Any other count sends nothing. The reply text is always the fixed
                        // "#AL#1".
                        case "L":
                            // Авторизация

                            var auth = message_sub[1].Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                            if (auth.Length == 2)
                            {
                                var imei = auth[0];
                                var pass = auth[1];
                                receiver.Imei = imei;
                                var authMessage = string.Format("#AL#{0}\r\n", "1");
                                var authBytes = Encoding.ASCII.GetBytes(authMessage);
                                receiver.Send(authBytes, authBytes.Length);

                                // The timer sends the "#QT#" request 10 s after login and then
                                // every 180 s; each matching login line starts a timer of its own.
                                new System.Threading.Timer(state =>
                                    {
                                        var reqMessage = "#QT#\r\n";
                                        var reqBytes = Encoding.ASCII.GetBytes(reqMessage);
                                        receiver.Send(reqBytes, reqBytes.Length);

                                    }, null ,10000,180000);
                            }

                            if (auth.Length == 4)
                            {

                                var imei = auth[1];
                                var pass = auth[2];
                                receiver.Imei = imei;
                                var authMessage = string.Format("#AL#{0}\r\n", "1");
                                var authBytes = Encoding.ASCII.GetBytes(authMessage);
                                receiver.Send(authBytes, authBytes.Length);

                                // The period here is -1 (Timeout.Infinite), so in the four-field
                                // layout "#QT#" is sent once, 10 s after login.
                                new System.Threading.Timer(state =>
                                {
                                    var reqMessage = "#QT#\r\n";
                                    var reqBytes = Encoding.ASCII.GetBytes(reqMessage);
                                    receiver.Send(reqBytes, reqBytes.Length);

                                },null,10000,-1);
                            }
                            break;
                        // Short record: date ddMMyy, time hhmmss, latitude, N/S, longitude, E/W,
                        // speed, course, height and satellites.
                        case "SD":
                            // Короткий пакет

                            var values_sd = message_sub[1].Split(new[] {";"}, StringSplitOptions.RemoveEmptyEntries);

                            // A body with fewer than ten fields gets no reply at all. Because the
                            // split drops empty fields, a blank field shifts every later value one
                            // place left and can bring the count below ten.
                            if (values_sd.Length >= 10)
                            {
                                var str_date_sd = values_sd[0];
                                var str_time_sd = values_sd[1];
                                var str_lat_sd = values_sd[2];
                                var north_sd = values_sd[3] == "N";
                                var str_lon_sd = values_sd[4];
                                var east_sd = values_sd[5] == "E";
                                var str_speed_sd = values_sd[6];
                                var str_course_sd = values_sd[7];
                                var str_height_sd = values_sd[8];
                                var str_sats_sd = values_sd[9];

                                // A date or time that doesn't match its exact format answers
                                // "#ASD#0". The break leaves only the switch, so the loop carries
                                // on with the next line.
                                DateTime datetime_sd;
                                //Формат даных тип  данных
                                if (!DateTime.TryParseExact(str_date_sd, "ddMMyy", CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out datetime_sd))
                                {
                                    var reply_sd_error = string.Format("#ASD#{0}\r\n", "0");
                                    var reply_sd_error_bytes = Encoding.ASCII.GetBytes(reply_sd_error);
                                    receiver.Send(reply_sd_error_bytes, reply_sd_error_bytes.Length);
                                    break;
                                }

                                // Формат время
                                TimeSpan time_sd;
                                // In a TimeSpan custom format "hh" is hours 0–23, so "143015"
                                // parses as 14:30:15 and "253015" fails.
                                if (!TimeSpan.TryParseExact(str_time_sd, "hhmmss", CultureInfo.InvariantCulture,
                                    out time_sd))
                                {
                                    var reply_sd_error = string.Format("#ASD#{0}\r\n", "0");
                                    var reply_sd_error_bytes = Encoding.ASCII.GetBytes(reply_sd_error);
                                    receiver.Send(reply_sd_error_bytes, reply_sd_error_bytes.Length);
                                    break;
                                }

                                // A coordinate that fails to parse becomes 0; the record is still
                                // answered with 1 as long as date and time parsed.
                                double lat_sd_val;
                                double.TryParse(str_lat_sd, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out lat_sd_val);

                                double lon_sd_val;
                                double.TryParse(str_lon_sd, NumberStyles.Float, CultureInfo.InvariantCulture,
                                    out lon_sd_val);

                                // Coordinates arrive as degrees and minutes packed into one
                                // number. The integer part of value/100 is the degrees, the rest
                                // is minutes, and the minutes divided by 60 give the fraction. For
                                // example 5544.6025 becomes 55 + 44.6025/60 = 55.743375.
                                int degrees;
                                double minutes;
                                degrees = (int)(lat_sd_val / 100);
                                minutes = lat_sd_val - (degrees * 100);
                                lat_sd_val = degrees + (minutes / 60);
                                degrees = (int)(lon_sd_val / 100);
                                minutes = lon_sd_val - (degrees * 100);
                                lon_sd_val = degrees + (minutes / 60);

                                // Any hemisphere text other than exactly "N" or "E", lowercase
                                // included, makes the value negative.
                                if (!north_sd)
                                    lat_sd_val = -lat_sd_val;
                                if (!east_sd)
                                    lon_sd_val = -lon_sd_val;

                                // Высота
                                int height_sd;
                                // int.TryParse uses the current culture's integer rules and yields
                                // 0 on failure, so a decimal speed such as "12.5" becomes 0.
                                int.TryParse(str_height_sd, out height_sd);

                                // Скорость
                                int speed_sd;
                                int.TryParse(str_speed_sd, out speed_sd);

                                // Курс
                                int course_sd;
                                int.TryParse(str_course_sd, out course_sd);

                                // Навигационные спутники
                                int sats_sd;
                                int.TryParse(str_sats_sd, out sats_sd);

                                // Sent only after both date and time parsed.
                                var reply_sd = string.Format("#ASD#{0}\r\n", "1");
                                var reply_sd_bytes = Encoding.ASCII.GetBytes(reply_sd);
                                receiver.Send(reply_sd_bytes, reply_sd_bytes.Length);
                            }

                            break;
                        // Long record: the ten SD fields followed by HDOP, inputs, outputs,
                        // comma-separated ADC values, iButton and comma-separated parameters. With
                        // fewer than sixteen fields there is no reply; as in SD, empty fields are
                        // dropped and shift later ones left.
                        case "D":
                            // Длинный пакет

                            var values_d = message_sub[1].Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

                            if (values_d.Length >= 16)
                            {
                                var str_date = values_d[0];
                                var str_time = values_d[1];
                                var str_lat = values_d[2];
                                var str_north_south = values_d[3];

                                var north = str_north_south == "N";

                                var str_lon = values_d[4];

                                var str_east_west = values_d[5];

                                var east = str_east_west == "E";

                                var str_speed = values_d[6];
                                var str_course = values_d[7];
                                var str_height = values_d[8];
                                var str_sats = values_d[9];
                                var str_Hdop = values_d[10];
                                var str_inputs = values_d[11];
                                var str_outputs = values_d[12];
                                var str_adc = values_d[13];
                                var str_ibutton = values_d[14];
                                var str_params = values_d[15];

                                // A bad date or time answers "#AD#0" and moves on to the next
                                // line.
                                DateTime datetime;
                                //Формат даных тип  данных
                                if (!DateTime.TryParseExact(str_date, "ddMMyy", CultureInfo.InvariantCulture,
                                    DateTimeStyles.None, out datetime))
                                {
                                    var reply_d_error = string.Format("#AD#{0}\r\n", "0");
                                    var reply_d_error_bytes = Encoding.ASCII.GetBytes(reply_d_error);
                                    receiver.Send(reply_d_error_bytes, reply_d_error_bytes.Length);
                                    break;
                                }

                                // Формат время
                                TimeSpan time;
                                if (!TimeSpan.TryParseExact(str_time, "hhmmss", CultureInfo.InvariantCulture,
                                    out time))
                                {
                                    var reply_d_error = string.Format("#AD#{0}\r\n", "0");
                                    var reply_d_error_bytes = Encoding.ASCII.GetBytes(reply_d_error);
                                    receiver.Send(reply_d_error_bytes, reply_d_error_bytes.Length);
                                    break;
                                }

                                double lat_val;
                                double.TryParse(str_lat, NumberStyles.Float, CultureInfo.InvariantCulture, out lat_val);


                                double lon_val;
                                double.TryParse(str_lon, NumberStyles.Float, CultureInfo.InvariantCulture, out lon_val);

                                int degrees;
                                double minutes;
                                // This is the same degrees-and-minutes conversion as in SD. For
                                // example 3745.1234 with "W" becomes -(37 + 45.1234/60), about
                                // -37.752057.
                                degrees = (int)(lat_val / 100);
                                minutes = lat_val - (degrees * 100);
                                lat_val = degrees + (minutes / 60);
                                degrees = (int)(lon_val / 100);
                                minutes = lon_val - (degrees * 100);
                                lon_val = degrees + (minutes / 60);

                                if (!north)
                                    lat_val = -lat_val;
                                if (!east)
                                    lon_val = -lon_val;

                                // Высота
                                int height;
                                int.TryParse(str_height, out height);

                                // Скорость
                                int speed;
                                int.TryParse(str_speed, out speed);

                                // Курс
                                int course;
                                int.TryParse(str_course, out course);

                                // Навигационные спутники
                                int sats;
                                int.TryParse(str_sats, out sats);

                                // Входные данные
                                int inputs;
                                // Inputs and outputs are each read as one integer; a non-numeric
                                // value gives 0.
                                int.TryParse(str_inputs, out inputs);

                                // Выходные
                                int outputs;
                                int.TryParse(str_outputs, out outputs);

                                // Дополнительные входы АЦП
                                var adc = str_adc.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);


                                // В необязательном поле в виде списка могут передаваться показания с различных датчиков(счетчиков)
                                // входящих в состав блока мониторинга. Формат элементов окончательно не определен, но примерный синтаксис 
                                // будет следующим: <event>:<val_type>:<val1>[,<val2>]
                                var parametrs = str_params.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                // Parameters are split on ',' first and then each on ':' with
                                // empties removed, and only items with exactly three parts are
                                // kept. So "SOS:1:5" passes, while "SOS:1" and "SOS::5" are
                                // skipped, and a value list like "a:b:1,2" loses "2" to the comma
                                // split. The case labels compare case-sensitively.
                                foreach (var prms in parametrs.Select(param => param.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries)).Where(prms => prms.Length == 3))
                                {
                                    switch (prms[0])
                                    {
                                        case "SOS":
                                            //.. Переход блока в тревожный режим
                                            break;
                                        case "text":
                                            //.. Передача оператору текстового сообщения

                                            break;
                                    }
                                }

                                // Reached once date and time parsed, whatever the other fields
                                // held.
                                var reply_d = string.Format("#AD#{0}\r\n", "1");
                                var reply_bytes = Encoding.ASCII.GetBytes(reply_d);
                                receiver.Send(reply_bytes, reply_bytes.Length);
                            }
                            break;

                        // Reached for the bare "#P#" through the special case that lets a one-part
                        // line in.
                        case "P":
                            // Ping

                            var reply_pong = Encoding.ASCII.GetBytes("#AP#\r\n");
                            receiver.Send(reply_pong,reply_pong.Length);

                            break;
                        // Batch: records separated by '|', each laid out like an SD record, plus
                        // the D extras when it has sixteen or more fields.
                        case "B":
                            // Пакетная передача данных

                            var values_b = message_sub[1].Split(new[] {'|'}, StringSplitOptions.RemoveEmptyEntries);

                            // A record whose date or time fails is skipped by continue, which also
                            // skips its sixteen-field part. A record with fewer than ten fields
                            // also fails the sixteen-field check, so nothing of it is read.
                            foreach (var message in values_b.Select(message => message.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)))
                            {
                                if (message.Length >= 10)
                                {
                                    var str_date = message[0];
                                    var str_time = message[1];
                                    var str_lat = message[2];
                                    var north = message[3] == "N";
                                    var str_lon = message[4];
                                    var east = message[5] == "E";
                                    var str_speed = message[6];
                                    var str_course = message[7];
                                    var str_height = message[8];
                                    var str_sats = message[9];

                                    DateTime datetime;
                                    //Формат даных тип  данных
                                    if (!DateTime.TryParseExact(str_date, "ddMMyy", CultureInfo.InvariantCulture,
                                        DateTimeStyles.None, out datetime))
                                    {
                                        continue;
                                    }

                                    // Формат время
                                    TimeSpan time;
                                    if (!TimeSpan.TryParseExact(str_time, "hhmmss", CultureInfo.InvariantCulture,
                                        out time))
                                    {
                                        continue;
                                    }

                                    double lat_val;
                                    double.TryParse(str_lat, NumberStyles.Float, CultureInfo.InvariantCulture,
                                        out lat_val);

                                    double lon_val;
                                    double.TryParse(str_lon, NumberStyles.Float, CultureInfo.InvariantCulture,
                                        out lon_val);

                                    int degrees;
                                    double minutes;
                                    degrees = (int)(lat_val / 100);
                                    minutes = lat_val - (degrees * 100);
                                    lat_val = degrees + (minutes / 60);
                                    degrees = (int)(lon_val / 100);
                                    minutes = lon_val - (degrees * 100);
                                    lon_val = degrees + (minutes / 60);

                                    if (!north)
                                        lat_val = -lat_val;
                                    if (!east)
                                        lon_val = -lon_val;

                                    // Высота
                                    int height;
                                    int.TryParse(str_height, out height);

                                    // Скорость
                                    int speed;
                                    int.TryParse(str_speed, out speed);

                                    // Курс
                                    int course;
                                    int.TryParse(str_course, out course);

                                    // Навигационные спутники
                                    int sats;
                                    int.TryParse(str_sats, out sats);
                                }

                                // Checked separately from the ten-field part, so any record that
                                // reaches it has already passed date and time parsing.
                                if (message.Length >= 16)
                                {
                                    var str_Hdop = message[10];

                                    var str_inputs = message[11];
                                    var str_outputs = message[12];
                                    var str_adc = message[13];

                                    var str_ibutton = message[14];
                                    var str_params = message[15];

                                    // Входные данные
                                    int inputs;
                                    int.TryParse(str_inputs, out inputs);

                                    // Выходные
                                    int outputs;
                                    int.TryParse(str_outputs, out outputs);

                                    // Дополнительные входы АЦП
                                    var adc = str_adc.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                }
                            }
                            // The count in "#AB#n" is the number of '|'-separated records, skipped
                            // ones included: three records with one bad date still answer "#AB#3".
                            Trace.WriteLineIf(_traceSwitch.TraceInfo, $"Send reply: #AB#{values_b.Length}\r\n", _traceSwitch.DisplayName);
                            var reply = Encoding.ASCII.GetBytes($"#AB#{values_b.Length}\r\n");
                            receiver.Send(reply, reply.Length);
                            break;
                        // The message text isn't read; any body gets "#AM#1".
                        case "M":
                            // Сообщения пользователя

                            var replyM = Encoding.ASCII.GetBytes("#AM#1\r\n");
                            receiver.Send(replyM, replyM.Length);
                            break;
                        case "IT":
                            //контроллер запрашивает информацию по размеру картриджа в блоках, что бы его нормально прочитать.

                            try
                            {
                                // FileData is emptied before the body is read, so even a malformed
                                // IT line throws away a partly received file.
                                receiver.FileData.Clear();
                                // The body is split on ';' keeping empty fields. Fewer than five
                                // fields throw IndexOutOfRangeException, which the empty catch
                                // swallows, leaving the block count and card number from the
                                // previous transfer.
                                var parameters = message_sub[1].Split(new[] { ';' });
                                var str_pack = parameters[0];
                                var str_id = parameters[1];
                                var str_card = parameters[2];
                                var str_options = parameters[3];
                                var str_count = parameters[4];
                                // Block count and card number change together, and only when the
                                // fifth field is an integer.
                                if (int.TryParse(str_count, out int count))
                                {
                                    receiver.FileBlockCount = count;
                                    receiver.CardNumber = str_card;
                                }
                            }
                            catch (Exception e)
                            { }

                            // Sent in every case, including after a swallowed parse error.
                            var reply_it = Encoding.ASCII.GetBytes($"#AIT#1\r\n");
                            receiver.Send(reply_it,reply_it.Length);
                            break;
                        // The header "#T#pack;length;index" precedes the block's raw bytes. A
                        // non-numeric length or index makes int.Parse throw, and fewer than three
                        // fields throw IndexOutOfRangeException; neither is caught, so the
                        // exception leaves OnData.
                        case "T":
                            var parameters_t = message_sub[1].Split(new[] { ';' });
                            var str_pack_t = parameters_t[0];
                            var str_length_t = parameters_t[1];
                            var str_index_t = parameters_t[2];


                            var index_t = int.Parse(str_index_t);
                            var length_t = int.Parse(str_length_t);
                            // The block's data follows the end of its line; a block not yet whole is neither taken nor answered.
                            var start_t = ascii.IndexOf('\n', ascii.IndexOf(messages[i], StringComparison.Ordinal)) + 1;
                            // Returning here also drops every later line in this buffer.
                            if (start_t + length_t > args.Data.Length)
                                return result;
                            var data = new byte[length_t];
                            Array.Copy(args.Data, start_t, data, 0, length_t);
                            receiver.FileData.AddRange(data);
                            // The lines after the block's data are the next messages.
                            messages = messages.Take(i + 1).Concat(ascii.Substring(start_t + length_t).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                            // Every block but the last is acknowledged with its index, and the
                            // last one triggers the write. With FileBlockCount 3, blocks 0 and 1
                            // get "#AT#0;1" and "#AT#1;1", and block 2 gets "#AT#1". A count of 0,
                            // as before any IT line, makes the first block count as the last.
                            if (index_t < receiver.FileBlockCount - 1)
                            {
                                var reply_index = Encoding.ASCII.GetBytes($"#AT#{str_index_t};1\r\n");
                                receiver.Send(reply_index,reply_index.Length);
                            }
                            else
                            {
                                var reply_t = Encoding.ASCII.GetBytes($"#AT#1\r\n");
                                receiver.Send(reply_t,reply_t.Length);

                                //Write data
                                try
                                {
                                    // When the database isn't available nothing is stored,
                                    // FileData keeps its bytes, and OnData still returns null.
                                    if (Manager.Server.DbAvailable)
                                    {
                                        using (var dbContext = new TachoDataEntities(Manager.Server))
                                        {

                                            // The card is found or created by number, and a new
                                            // card is saved at once, before its CardId is read for
                                            // the CardData row.
                                            var card =
                                                dbContext.CardSet.FirstOrDefault(
                                                    crd => crd.CardNumber == receiver.CardNumber);
                                            if (card == null)
                                            {
                                                card = dbContext.CardSet.Create();
                                                card.CardNumber = receiver.CardNumber;
                                                dbContext.CardSet.Add(card);
                                                dbContext.SaveChanges();
                                            }

                                            var fileContent = receiver.FileData.ToArray();

                                            // Start values are the extremes, so the first parsed
                                            // activity date replaces both; if none parses they
                                            // stay, and the check below throws.
                                            var dateFrom = DateTime.MaxValue;
                                            var dateTo = DateTime.MinValue;
                                            try
                                            {
                                                // DriverHelper.ParseBuffer turns the raw bytes into
                                                // XML text. Characters XML forbids are stripped
                                                // before XDocument.Parse, so a stray control
                                                // character doesn't fail the whole document.
                                                var xContent =
                                                    XDocument.Parse(
                                                        RemoveXmlInvalidCharacters(
                                                    DriverHelper.ParseBuffer(fileContent,
                                                        fileContent.Length)));
                                                // Each missing element in the Report, Card,
                                                // Driver_Activity_Data, CardDriverActivity chain
                                                // throws into the catch below, which saves the raw
                                                // file instead of a database row. Names are matched
                                                // as plain names without a namespace, taking the
                                                // first match among descendants.
                                                if (xContent.Root == null)
                                                {
                                                    throw new Exception("Wrong xml format");
                                                }
                                                var report =
                                                    xContent.Root.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(x =>
                                                            x.Name == "Report");
                                                if (report == null)
                                                {
                                                    throw new Exception("Wrong xml format");
                                                }
                                                var tachographCard =
                                                    report.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(
                                                            x => x.Name == "Card");
                                                if (tachographCard == null)
                                                {
                                                    throw new Exception("Wrong xml format");
                                                }

                                                var driverActivityData =
                                                    tachographCard.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(x =>
                                                            x.Name == "Driver_Activity_Data");
                                                if (driverActivityData == null)
                                                {
                                                    throw new Exception("Wrong xml format");
                                                }

                                                var driverActivity =
                                                    driverActivityData.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(x =>
                                                            x.Name == "CardDriverActivity");
                                                if (driverActivity == null)
                                                {
                                                    throw new Exception("Wrong xml format");
                                                }

                                                // This one is optional; when absent the card's
                                                // LoadingDate is left as it was.
                                                var lastCardDownload =
                                                    tachographCard.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(
                                                            x => x.Name == "lastCardDownload");

                                                // For each ActivityDailyRecord the first
                                                // activityRecordDate inside it is taken, records
                                                // without one are skipped, and the range is widened.
                                                // A date not matching "dd/MM/yyyy HH:mm:ss" exactly
                                                // is ignored rather than failing.
                                                foreach (var dateElement in driverActivity.DescendantNodesAndSelf()
                                                    .OfType<XElement>()
                                                    .Where(x =>
                                                        x.Name == "ActivityDailyRecord")
                                                    .Select(xElement => xElement.DescendantNodesAndSelf()
                                                        .OfType<XElement>()
                                                        .FirstOrDefault(x =>
                                                            x.Name == "activityRecordDate"))
                                                    .Where(dateElement => dateElement != null))
                                                {
                                                    DateTime date;
                                                    if (DateTime.TryParseExact(dateElement.Value,
                                                        "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture,
                                                        DateTimeStyles.None, out date))
                                                    {
                                                        if (date > dateTo)
                                                        {
                                                            dateTo = date;
                                                        }
                                                        if (date < dateFrom)
                                                        {
                                                            dateFrom = date;
                                                        }
                                                    }
                                                }

                                                // If any date parsed, both ends were set, so this
                                                // throws only when none did.
                                                if (dateFrom == DateTime.MaxValue || dateTo == DateTime.MinValue)
                                                {
                                                    throw new Exception("Wrong xml format");
                                                }

                                                // The name is written as surname then first names,
                                                // both trimmed, and only when both elements exist;
                                                // otherwise the card keeps its stored name.
                                                var cardHolderName =
                                                    xContent.Root.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(el => el.Name == "CardHolderName");
                                                var holderName = string.Empty;
                                                if (cardHolderName != null)
                                                {
                                                    var firstNames =
                                                        cardHolderName.DescendantNodesAndSelf().OfType<XElement>()
                                                            .FirstOrDefault(
                                                                el => el.Name == "holderFirstNames");
                                                    var surname =
                                                        cardHolderName.DescendantNodesAndSelf().OfType<XElement>()
                                                            .FirstOrDefault(
                                                                el => el.Name == "holderSurname");
                                                    if (firstNames != null && surname != null)
                                                    {
                                                        holderName = surname.Value.Trim() + " " + firstNames.Value.Trim();
                                                    }
                                                }

                                                // An absent element leaves MinValue, which means no
                                                // change to the card. A present value that doesn't
                                                // match the format throws and sends the file to the
                                                // catch.
                                                var cardExpiryDateElement =
                                                    xContent.Root.DescendantNodesAndSelf().OfType<XElement>()
                                                        .FirstOrDefault(
                                                            el => el.Name == "cardExpiryDate");
                                                var cardExpiryDate = DateTime.MinValue;
                                                if (cardExpiryDateElement != null &&
                                                    !DateTime.TryParseExact(cardExpiryDateElement.Value,
                                                        "dd/MM/yyyy HH:mm:ss",
                                                        CultureInfo.InvariantCulture, DateTimeStyles.None,
                                                        out cardExpiryDate))
                                                {
                                                    throw new Exception("Can't read card expiry date");
                                                }

                                                if (!string.IsNullOrWhiteSpace(holderName))
                                                {
                                                    card.CardHolderName = holderName;
                                                }

                                                if (cardExpiryDate != DateTime.MinValue)
                                                {
                                                    card.ExpiryDate = cardExpiryDate;
                                                }

                                                if (lastCardDownload != null)
                                                {
                                                    // DateTime.Parse uses the current culture, and text
                                                    // it can't read throws into the catch below.
                                                    card.LoadingDate = DateTime.Parse(lastCardDownload.Value);
                                                }
                                                // Changes to the tracked card are written by the
                                                // SaveChanges that also adds the CardData row.
                                                card.UploadDate = DateTime.UtcNow;


                                            }
                                            catch (Exception e)
                                            {
                                                // On any failure in the parse block, the raw bytes
                                                // go to a .ddd file in the DDDFolder setting, or
                                                // c:\logs when that is unset, named by local time to
                                                // the second. FileMode.Create overwrites a file of
                                                // the same name. FileData isn't cleared here, and a
                                                // card created above stays saved.
                                                Trace.WriteLine(e);

                                                var saveFilePath = ConfigurationManager.AppSettings["DDDFolder"];
                                                if (string.IsNullOrEmpty(saveFilePath))
                                                {
                                                    saveFilePath = "c:\\logs";
                                                }
                                                using (
                                                    var fileToSave =
                                                        new FileStream(
                                                            Path.Combine(saveFilePath, "",
                                                                $"Card{DateTime.Now.ToString("dd-MM-yyyy HHmmss")}.ddd"),
                                                            FileMode.Create))
                                                {
                                                    fileToSave.Write(receiver.FileData.ToArray(), 0,
                                                        receiver.FileData.Count);
                                                    fileToSave.Flush();
                                                }

                                                return null;
                                            }

                                            // The row stores the whole raw file together with the
                                            // activity date range found in it.
                                            var cardData = dbContext.CardDatas.Create();
                                            cardData.CardCardId = card.CardId;
                                            cardData.Data = fileContent;
                                            cardData.DateFrom = dateFrom;
                                            cardData.DateTo = dateTo;
                                            cardData.UploadDate = DateTime.UtcNow;

                                            dbContext.CardDatas.Add(cardData);
                                            dbContext.SaveChanges();
                                            // FileData is cleared only here, after both the parse
                                            // and the save succeeded.
                                            receiver.FileData.Clear();
                                        }
                                    }
                                    // Reached after the last block whether or not the database was
                                    // available, so lines after the block in this buffer are not
                                    // handled.
                                    return null;
                                }
                                catch (Exception e)
                                {
                                    // Errors from the database lookup, SaveChanges or writing the
                                    // fallback file are rethrown to the caller; the inner catch
                                    // covers only the parse block.
                                    throw;
                                }
                            }
                            // Reached only for blocks before the last.
                            break;

                            //контроллер передает блок данных карты(например .ddd-файл)
                    }
                }
            }
             return result;
        }

        /// <summary>
        /// The regex removes every character outside the listed set. Tab, LF, CR, U+0020–U+D7FF and
        /// U+E000–U+FFFD are kept, so a NUL or U+0001 from the card parser is dropped.
        /// </summary>
        public static string RemoveXmlInvalidCharacters(string s)
        {
            return System.Text.RegularExpressions.Regex.Replace(s,
              "[^" +
              "\x09" + "\x0A" + "\x0D" +
              "\x20-\uD7FF" +
              "\uE000-\uFFFD" + @"\u10000-\u10FFFF" + "]",
              string.Empty);
        }



        /// <summary>
        /// Only a TCP connection whose current receiver is an ITcpReceiver but not yet a
        /// WialonReceiver gets a new WialonReceiver. It is built on the same TcpClient and tied
        /// back to this device. A receiver that is already a WialonReceiver, or any other protocol,
        /// yields null.
        /// </summary>
        public ITerminalReceiver GetReceiver(byte[] data, ITerminalReceiver oldReceiver, string protocol)
        {
            if (protocol == "TCP" && oldReceiver is ITcpReceiver)
            {
                if (!(oldReceiver is WialonReceiver))
                {
                    return new WialonReceiver(((ITcpReceiver) oldReceiver).Client){Device = this};
                }
                return null;
            }
            return null;
        }
    }
}
