/*
 * Sends a byte array over a serial port with the XMODEM protocol on a worker thread, in 128-byte
 * or 1024-byte blocks. Start stores the port, data and callbacks, starts a timer that reports
 * progress every _interval milliseconds, then starts the thread. The thread waits for the
 * receiver's start byte, sends numbered blocks with a sum or CRC, resends on NAK or silence, and
 * ends with EOT. The outcome is left in _XMODEM_RESULT; the thread then calls Stop for a last
 * progress report and sets the caller's wait handle, so a caller should wait on that handle before
 * reading the result. Stop from outside only clears _continue, which the thread checks before the
 * start wait and before each block.
 */
using System;
using System.IO.Ports;
using System.Threading;


namespace WF6000_Firmware_Update_Tool
{
	class XModem_Sender
	{

		/// <summary>
		/// eNONE is held while the transfer runs; eUSER_CANCEL is set only when the thread ends
		/// with no other result, which happens when _continue was cleared.
		/// </summary>
		public enum enXMODEM_RESUL
		{
			eNONE,
			eOK,
			eCANCEL,
			eNOSYNC,
			eRETRY_ERR,
			eXMIT_ERR,
			eEOT_ERR,
			eUSER_CANCEL
		}

		enXMODEM_RESUL _xmodem_result = enXMODEM_RESUL.eNONE;
		public enXMODEM_RESUL _XMODEM_RESULT
		{
			get
			{
				return _xmodem_result;
			}
		}

		public enum enXMODEM_TRANS_SIZE_TYPE
		{
			e128,
			e1024
		}

		enXMODEM_TRANS_SIZE_TYPE _trans_size = enXMODEM_TRANS_SIZE_TYPE.e128;
		byte[] _source_buffer;

		long _total_bytes = 0;
		long _sent_bytes = 0;
		int _nack_cnt = 0;

		Thread _thread = null;
		bool _continue = false;
		EventWaitHandle _blocking_handle = null;
		long _started_tick = 0;

		int _interval = 200;
		/// <summary>
		/// Read only by Start when it sets up the timer, so a change after Start has no effect on
		/// the running timer.
		/// </summary>
		public int _INTERVAL
		{
			get
			{
				return _interval;
			}
			set
			{
				_interval = value;
			}
		}

		System.Timers.Timer _display_timer = null;
		SerialPort _sp = null;

		public delegate void ProgressCallback(long sent_bytes);
		public delegate void DebugMessageCallback(string message);
		ProgressCallback _progresscallback = null;
		DebugMessageCallback _debugmessagecallback = null;

		// 先頭のデータからパケット送信になります。
		public void Start(SerialPort sp, byte[] file_contens, enXMODEM_TRANS_SIZE_TYPE trans_size_type, ProgressCallback progresscallback, DebugMessageCallback debugmessagecallback,
			EventWaitHandle blocking_handle)
		{

			_sp = sp;
			_source_buffer = file_contens;
			_trans_size = trans_size_type;

			_blocking_handle = blocking_handle;

			// _sent_bytes, _nack_cnt and _xmodem_result are not reset here, so they carry over if
			// Start is called again on the same instance.
			_total_bytes = _source_buffer.Length;
			_continue = true;

			_progresscallback = progresscallback;
			_debugmessagecallback = debugmessagecallback;

			_started_tick = DateTime.Now.Ticks;

			_display_timer = new System.Timers.Timer();
			_display_timer.Elapsed += new System.Timers.ElapsedEventHandler(_display_timer_Elapsed);
			_display_timer.Interval = _interval;
			_display_timer.Start();

			// Started last, so that the thread finds the callbacks and the timer in place.
			_thread = new Thread(new ThreadStart(this.Sender_Thread_Function));
			_thread.Start();
		}

		/// <summary>
		/// Also called by the sender thread itself when it finishes; the direct call to the timer
		/// handler sends one last progress value after the timer is stopped.
		/// </summary>
		public void Stop()
		{
			_continue = false;
			_display_timer.Stop();

			_display_timer_Elapsed(null, null);
		}

		/// <summary>
		/// Runs on a timer thread, not the caller's thread. _sent_bytes grows by a whole block per
		/// ACK and can pass the data length, so the value is capped: 300 bytes in 128-byte blocks
		/// reach 384 but report 300.
		/// </summary>
		void _display_timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (_progresscallback != null)
			{
				if (_sent_bytes < _total_bytes)
				{
					_progresscallback(_sent_bytes);
				}
				else
				{
					_progresscallback(_total_bytes);
				}
			}
		}

		//XModem
		static public readonly byte XM_SOH = 1;
		static public readonly byte XM_STX = 2;
		static public readonly byte XM_STY = 3;
		static public readonly byte XM_EOT = 4;
		static public readonly byte XM_ACK = 6;
		static public readonly byte XM_NAK = 21;
		static public readonly byte XM_CAN = 24;
		static public readonly byte XM_CTRLZ = 26;
		static public readonly int DLY_1S = 1000;
		/// <summary>
		/// Each block is sent at most this many times, each followed by a one-second wait for a
		/// reply.
		/// </summary>
		static public readonly int MAXRETRANS = 25;

		// 受信メッセージ
		byte[] _response = new byte[1024];


		/**
		シリアルでの入力シーケンス
		*/
		int _inbyte(int count)
		{
			// count is a timeout in milliseconds. A timeout returns 0, so a received 0x00 byte and
			// silence look the same to callers.
			try
			{
				_sp.ReadTimeout = count;
				return _sp.ReadByte();
			}
			catch (TimeoutException)
			{
				return 0;
			}
		}

		/**
		シリアルでの出力シーケンス
		*/
		void _outbyte(byte value)
		{
			byte[] v = new byte[1];
			v[0] = value;
			_outbyte(v, 0, 1);
		}

		/**
		シリアルでの出力シーケンス
		*/
		void _outbyte(byte[] values, int offset, int len)
		{
			_sp.Write(values, offset, len);
		}

		void flushinput()
		{
		}

		/*
		XMODEM出力シーケンス
		*/

		void Sender_Thread_Function()
		{
			//リトライ回数
			int errors = 0;

			//状態確認用の変数
			int st = -1;

			//パケットナンバー
			byte sequence_number = 1;

			while (_continue)
			{
				// 受信側からの開始要求を待ちます。
				bool synced = false;
				bool canceled = false;
				// Up to 20 reads of one second each wait for the receiver. A 67 byte chooses CRC
				// mode (st = 1) and NAK chooses the one-byte sum (st = 0); any other byte only
				// uses up a try.
				for (errors = 0; errors < 20; errors++)
				{
					int result = _inbyte(DLY_1S * 1);
					if (result >= 0)
					{
						if (result == 67)
						{
							st = 1;
							synced = true;
							break;
						}
						else if (result == XM_NAK)
						{
							if (_debugmessagecallback != null)
							{
								_debugmessagecallback("NACK");
							}
							st = 0;
							synced = true;
							break;
						}
						else if (result == XM_CAN)
						{
							if (_debugmessagecallback != null)
							{
								_debugmessagecallback("CANCEL");
							}

							// A cancel counts only when a second CAN follows within a second;
							// otherwise the byte read here is dropped and the wait goes on.
							result = _inbyte(DLY_1S);
							if (result != XM_CAN)
							{
								continue;
							}

							_outbyte(XM_ACK);
							flushinput();

							_xmodem_result = enXMODEM_RESUL.eCANCEL;
							canceled = true;
							break;
						}
						else if (result == 0x00)
						{
							if (_debugmessagecallback != null)
							{
								_debugmessagecallback("Read Timeout.");
							}
						}
						else
						{
							if (_debugmessagecallback != null)
							{
								_debugmessagecallback(string.Format("Unknown Byte:0x{0:X2}[{1}].", result, (char)result));
							}

						}
					}
				}

				if (canceled)
				{
					break;
				}

				if (!synced)
				{
					//指定リトライ回数を超えた場合は、NoSync扱いで終了
					for (int i = 0; i < 3; i++)
					{
						_outbyte(XM_CAN);						//CAN(to stop receiver task)
					}

					flushinput();
					_xmodem_result = enXMODEM_RESUL.eNOSYNC;
					break;
				}

				//128/1024の両方に対応したパケット送信
				while (_continue)
				{
					byte[] packet;

					if (_trans_size == enXMODEM_TRANS_SIZE_TYPE.e128)
					{
						// One array fits either layout: 3 header bytes, the block, then one sum
						// byte or two CRC bytes; in sum mode the last byte is not sent.
						packet = new byte[128 + 4 + 1];
						packet[0] = XM_SOH;
					}
					else
					{
						packet = new byte[1024 + 4 + 1];
						packet[0] = XM_STX;
					}

					//パケット送信
					packet[1] = sequence_number;
					// The block number and its ones' complement; the byte counter wraps from 255
					// to 0.
					packet[2] = (byte)~sequence_number;
					int mtu;
					if (_trans_size == enXMODEM_TRANS_SIZE_TYPE.e128)
					{
						mtu = 128;
					}
					else
					{
						mtu = 1024;
					}
					//ソースファイルの残りのサイズ
					int source_rest_size = (int)_total_bytes - (int)_sent_bytes;
					// The remainder goes negative only after the last ACK pushed _sent_bytes past
					// the data length, which ends the transfer with EOT. With 300 bytes in
					// 128-byte blocks: 128, 128, 44, then 300 - 384 = -84.
					if (source_rest_size > mtu)
					{
						source_rest_size = mtu;
					}

					if (source_rest_size < 0)
					{
						//EOT送信リトライカウント
						//残りのサイズがマイナスになったのでEOT(FileEnd)送信
						int result = 0;
						for (int i = 0; i < 10; i++)
						{
							//EOTは終了コード
							_outbyte(XM_EOT);

							//終了結果受信
							result = _inbyte(DLY_1S << 1);
							if (result == XM_ACK)
							{
								break;
							}
						}

						flushinput();

						// 上記で受信結果がACKだったらOK
						if (result == XM_ACK)
						{
							// 送信に成功

							_xmodem_result = enXMODEM_RESUL.eOK;
							break;
						}

						// 送信に失敗
						_xmodem_result = enXMODEM_RESUL.eXMIT_ERR;
						break;

					}

					else
					{
						//ソースファイルの残りのサイズが0以上

						//残りの送信データサイズが0の場合はXM_CTRLZを入れる
						if (source_rest_size == 0)
						{
							// Reached when the data length is an exact multiple of the block size,
							// or zero: an extra block holding one CTRLZ and zeros is sent before
							// EOT.
							packet[3] = XM_CTRLZ;
						}
						else
						{
							Array.Copy(_source_buffer, _sent_bytes, packet, 3, source_rest_size);
							//パケットのバイトサイズに満たない場合はXM_CTRLZを入れる
							if (source_rest_size < mtu)
							{
								// A short last block gets a single CTRLZ after the data; the rest
								// of the new array stays zero.
								packet[3 + source_rest_size] = XM_CTRLZ;
							}
						}
					}


					if (st == 1)
					{
						//CRC計算
						//0x1021
						ushort chksum = Crc16.crc16_ccitt(packet, 3, mtu);
						// The CRC covers the data area only and is stored high byte first.
						packet[mtu + 3] = (byte)((chksum >> 8) & 0xFF);
						packet[mtu + 4] = (byte)(chksum & 0xFF);
					}
					else
					{
						//単純サムを計算
						byte chksum = 0;
						for (int a = 3; a < mtu + 3; ++a)
						{
							// Byte addition wraps, so the sum is taken mod 256.
							chksum += packet[a];
						}
						packet[mtu + 3] = chksum;
					}

					//パケット送信リトライ処理
					bool acked = false;
					for (int i = 0; i < MAXRETRANS; ++i)
					{
						//パケット送信
						_outbyte(packet, 0, mtu + 4 + ((st == 1) ? 1 : 0));

						//送信結果受信処理
						int result = _inbyte(DLY_1S);
						//送信した結果をみて成功ならパケットナンバーをインクリメントして送信リトライ処理終了
						if (result >= 0)
						{
							if (result == XM_ACK)
							{
								//パケットナンバーの切り替え
								++sequence_number;

								// Counts a full block even when the last one was short, which is
								// why the remainder can go negative.
								_sent_bytes += mtu;
								acked = true;
								break;
							}
							else if (result == XM_CAN)
							{
								if (_debugmessagecallback != null)
								{
									_debugmessagecallback("CANCEL.");
								}

								result = _inbyte(DLY_1S);
								if (result != XM_CAN)
								{
									// Without a second CAN the same block is sent again.
									continue;
								}

								_outbyte(XM_ACK);
								flushinput();
								_xmodem_result = enXMODEM_RESUL.eCANCEL;
								canceled = true;
								break;
							}
							else if (result == XM_NAK)
							{
								if (_debugmessagecallback != null)
								{
									_debugmessagecallback("NACK.");
								}
								++_nack_cnt;
								continue;
							}

							// Any other byte, including the 0 that _inbyte returns on timeout, is
							// logged as a timeout and the block is resent.
							if (_debugmessagecallback != null)
							{
								_debugmessagecallback("Read Timeout.");
							}
						}
					}

					if (canceled)
					{
						break;
					}

					if (!acked)
					{
						//パケットを送信したが応答がない場合は
						for (int i = 0; i < 3; i++)
						{
							_outbyte(XM_CAN);  /* cancel */
						}

						flushinput();

						_xmodem_result = enXMODEM_RESUL.eXMIT_ERR;
						break;
					}
				}

				break;
			}

			// Still eNONE only when a loop ended because _continue was cleared by an outside Stop;
			// no CAN is sent to the receiver in that case.
			if (_xmodem_result == enXMODEM_RESUL.eNONE)
			{
				_xmodem_result = enXMODEM_RESUL.eUSER_CANCEL;
			}

			//終了
			Stop();

			// Lets a caller blocked on this handle go on once the result is final.
			if (_blocking_handle != null)
			{
				_blocking_handle.Set();
			}

		}
	}
}
