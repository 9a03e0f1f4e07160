using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace EvlaLinConfigurator.UiCore.Settings.Password
{
    /// <summary>
    /// class used to generate a password hash per the PBKDF2 hashing algorithm
    /// </summary>
    public class PasswordHash
    {
        /// <summary>
        /// salt size in bytes
        /// </summary>
        public const int SALT_BYTE_SIZE = 16;

        /// <summary>
        /// hash size in bytes
        /// </summary>
        public const int HASH_BYTE_SIZE = 16;

        /// <summary>
        /// iterations used by the password hashing algorithm
        /// </summary>
        public const int PBKDF2_ITERATIONS = 100000;

        #region - index locations in the hash result-

        /// <summary>
        /// Index constants name the three fields of the stored layout: iteration count, salt,
        /// digest. The methods below use literal byte offsets rather than these values.
        /// </summary>
        public const int ITERATION_INDEX = 0;

        public const int SALT_INDEX = 1;

        public const int PBKDF2_INDEX = 2;
        #endregion

        /// <summary>
        /// method that creates a password hash (PBKDF2) The hash array should be constructed
        /// as follows:
        /// 
        ///     index0-2  iterations in thousands in network byte order (MSB first)
        ///     index3-18  salt (16 bytes)
        ///     index19-34 hash 
        /// </summary>
        /// <param name="Password">unhased user input password to be hashed</param>
        /// <returns> byte array with the above described structure</returns>
        public static byte[] CreateHash(string Password)
        {
            // generate a random salt
            var CsRand = new RNGCryptoServiceProvider();
            // A fresh 16-byte salt per call means hashing the same password twice gives different
            // results, so stored hashes can only be checked through ValidatePassword.
            byte[] Salt = new byte[SALT_BYTE_SIZE];
            CsRand.GetBytes(Salt);

            // hash the password and combine it with the salt
            byte[] Hash = PBKDF2(Password, Salt, PBKDF2_ITERATIONS, HASH_BYTE_SIZE);

            // create the resulting hash byte[].  Make sure it is in network
            // byte order for the iterations
            byte[] ResultHash = new byte[Salt.Length + Hash.Length + 3];
            // Bytes 0-2 hold the iteration count divided by 1000, most significant byte first.
            // 0,0,100 gives 100 * 1000 = 100000, matching PBKDF2_ITERATIONS; change both together.
            ResultHash[0] = 0;
            ResultHash[1] = 0;
            ResultHash[2] = 100;
            // The salt fills bytes 3-18 and the digest bytes 19-34, so the result is always 3 + 16
            // + 16 = 35 bytes.
            Salt.CopyTo(ResultHash, 3);
            Hash.CopyTo(ResultHash, 19);

            return ResultHash;
        }

        /// <summary>
        /// method that validates an unhashed password against the passed current hash
        /// </summary>
        /// <param name="Password">unhashed password to be validated</param>
        /// <param name="CorrectHash">current hashed password</param>
        /// <returns>result of the validation</returns>
        public static bool ValidatePassword(string Password, byte[] CorrectHash)
        {
            // A null password fails validation instead of reaching the key derivation.
            if(Password == null)
            {
                return false;
            }

            // grab the number of iterations from bytes 1 and 2 (MSB first).
            //
            // we also multiply the Iteration int by 1000 to accomadate the omission of the
            // trailing 3 0's when we store the iterations
            int Iterations = ((int)CorrectHash[1] * 256 + (int)CorrectHash[2]) * 1000;

            // extract the salt & hash digest
            byte[] Salt = new byte[SALT_BYTE_SIZE];
            // Byte 0 of the iteration field is not read, so counts are limited to 65535 thousand.
            // Example: bytes 1 and 2 of 1 and 134 give (256 + 134) * 1000 = 390000.
            byte[] Hash = new byte[HASH_BYTE_SIZE];

            // CorrectHash must hold at least 35 bytes or these copies throw.
            Array.Copy(CorrectHash, 3, Salt, 0, Salt.Length);
            Array.Copy(CorrectHash, 19, Hash, 0, Hash.Length);

            // A stored count of zero is treated as a malformed hash and rejects the password.
            if(Iterations > 0)
            {
                // generate the hash
                byte[] PassHash = PBKDF2(Password, Salt, Iterations, Hash.Length);

                // do a constant time validation
                return SlowEquals(Hash, PassHash);
            }
            else
            {
                // invalid hash
                return false;
            }

        }

        /// <summary>
        /// method to test a byte array for equlity.  This method should take the same
        /// amount of time as the byte arrays independant of how many bytes are equal.  Additionaly
        /// this method takes the same amount of time if the arrays have the same length regardless+
        /// of the values
        /// </summary>
        /// <param name="a">byte array 1</param>
        /// <param name="b">byte array 2</param>
        /// <returns>resulting equlaity</returns>
        private static bool SlowEquals(byte[] a, byte[] b)
        {
            // since we need to test a bytewise comparison, the lengths of the byte arrays
            // need to be taken into account.
            uint diff = (uint)(a.Length ^ b.Length);

            // now cycle through the bytes and compare accordingly
            for(int i = 0; (i < a.Length && i < b.Length); i++)
            {
                // bit-wise xor values of 0 are stored in the byte.  If any bytes
                // bytes do NOT match, it will store a value other than zero (thus 
                // making it not-equatable at the end of the function)
                diff |= (uint)(a[i] ^ b[i]);
            }

            // test the diff variable and see if we resolve to zero.
            return diff == 0;
        }

        /// <summary>
        /// method to calculate the PBKDF2 salt using the specidied iterations and desired bytes
        /// </summary>
        /// <param name="Password">unhused password to hash</param>
        /// <param name="Salt">randomly generated salt for this hash</param>
        /// <param name="Iterations">number of iterations the hash will be run through</param>
        /// <param name="OutputBytes">number of bytes that will make up the final hash</param>
        /// <returns>The produced hash</returns>
        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
        {
            // The salt and iteration count must match those used in CreateHash, or the same
            // password gives a different digest.
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt);
            pbkdf2.IterationCount = iterations;

            return pbkdf2.GetBytes(outputBytes);
        }

        // bw used for background responsibilities
        private BackgroundWorker _bw;

        // The task completion source that the Task that is returned will run
        // from
        private TaskCompletionSource<bool> _Tcs;

        /// <summary>
        /// method to validate the user password against the stored password
        /// </summary>
        /// <param name="Password"></param>
        /// <param name="CorrectHash"></param>
        /// <returns></returns>
        public Task<bool> ValidatePasswordAsnc(string Password, byte[] CorrectHash)
        {
            // set up the background worker
            _bw = new BackgroundWorker();
            // The result is delivered through the completion source in bw_RunWorkerCompleted
            // rather than returned directly.
            _bw.WorkerSupportsCancellation = false;
            _bw.WorkerReportsProgress = false;
            _bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // run the background thread with the current password and current hash
            _bw.RunWorkerAsync(Tuple.Create(Password, CorrectHash));

            // create a new taskcompletionsource
            _Tcs = new TaskCompletionSource<bool>();

            // return the task which wull be actioned from the bw event
            return _Tcs.Task;
        }

        /// <summary>
        /// Runs on a thread-pool thread so the slow key derivation does not block the caller.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Tuple<string, byte[]> Args = (Tuple<string, byte[]>)e.Argument;

            // do the validation
            bool Value = ValidatePassword(Args.Item1, Args.Item2);

            // store the result
            e.Result = Value;
        }

        /// <summary>
        /// Any exception from the worker is reported as a failed validation rather than a faulted
        /// task. Each call replaces _bw and _Tcs, so overlapping calls on one instance share the
        /// latest completion source.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(e.Error != null)
            {
                _Tcs.SetResult(false);
                return;
            }

            // set the result
            _Tcs.SetResult((bool)(e.Result));
        }

    }
}
