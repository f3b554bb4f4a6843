/*
 * Runs a periodic background job that syncs local files with an S3 bucket. Each DoWork run first
 * calls excluiarquivos, which deletes files already in the bucket and moves the rest back to the
 * send folder. It then calls TransmiteDadosS3, which gathers pending files into that folder and
 * uploads them in name order. Static flags on ClasseAssessoria are shared with the app:
 * WorkFuncionando marks an upload in progress, possuiInternet holds the last connectivity result,
 * and inicioAplicacao asks for one progress toast.
 */
using System;
using System.IO;
using AndroidX.Work;
using Android.App;
using Android.Content;
using Java.Util.Concurrent;
using Xamarin.Essentials;
using Amazon;
using Amazon.S3.Model;
using Amazon.S3;
using Amazon.Runtime.Internal;
using Amazon.Runtime;

namespace ixreNia.Droid
{
    public class WatchDogWorker : Worker
    {
        static string uniqueWorkName = "br.com.miterex.mobile.watch_dog_worker";
        /// <summary>
        /// WorkManager repeats the job every 15 minutes, and the run may start within the last 5
        /// minutes of each period.
        /// </summary>
        static long repeatIntervalMin = 15;
        static long flexIntervalMin = 5;

        public WatchDogWorker(Android.Content.Context context, WorkerParameters workerParameters) : base(context, workerParameters)
        { }

        static PeriodicWorkRequest getOwnWorkRequest()
        {
            // Runs are also held back until a network connection is available.
            return PeriodicWorkRequest.Builder
                .From<WatchDogWorker>(repeatIntervalMin, TimeUnit.Minutes, flexIntervalMin, TimeUnit.Minutes)
                .SetConstraints(
                    new Constraints.Builder()
                    .SetRequiredNetworkType(NetworkType.Connected)
                    .Build()
                )
                .Build();
        }

        public static void enqueueSelf()
        {
            // only enqueue self if not enqueued already
            // never replace or trigger a new one if a previous one is pending or running
            //  because we want to prioritize the first one that started running
            WorkManager.GetInstance(Android.App.Application.Context)
                .EnqueueUniquePeriodicWork(
                    uniqueWorkName,
                    ExistingPeriodicWorkPolicy.Keep,
                    getOwnWorkRequest()
                );
        }

        public override ListenableWorker.Result DoWork()
        {
            // Lets the upload loop show one progress toast for this run.
            ClasseAssessoria.inicioAplicacao = true;

            // Runs before TransmiteDadosS3, so it still sees the possuiInternet value left from
            // the previous check.
            excluiarquivos();

            TransmiteDadosS3();

            ClasseAssessoria.WorkFuncionando = false;

            return ListenableWorker.Result.InvokeSuccess();
        }


        public static void TransmiteDadosS3()
        {

            // Only a positive result counts as online; the result is stored for excluiarquivos and
            // for the toast callback.
            if (ClasseAssessoria.VerificaInternet(1) > 0)
            {
                ClasseAssessoria.possuiInternet = true;
            }
            else
            {
                ClasseAssessoria.possuiInternet = false;
                return;
            }


            if (!Directory.Exists(Paramsettings.cPastaEnviarWork))
            {
                return;
            }


            // A call made while an upload is already marked as running does nothing.
            if (ClasseAssessoria.WorkFuncionando == false)
            {
                try
                {

                    ClasseAssessoria.WorkFuncionando = true;

                    PostDados.MoveTodosArquivosEnviarParaWork();

                    DirectoryInfo Info = new DirectoryInfo(Paramsettings.cPastaEnviarWork);
                    // Files are sorted by ordinal, case-insensitive name, so "a10.dat" comes
                    // before "A2.dat" because '1' sorts before '2'.
                    FileInfo[] ArquivosEnviar = Info.GetFiles("*.*");


                    // Sort by name.
                    Array.Sort(ArquivosEnviar, (x, y) => String.Compare(x.Name, y.Name, comparisonType: StringComparison.OrdinalIgnoreCase));

                    if (ArquivosEnviar.Length == 0)
                    {
                        return;
                    }

                    // Without a non-empty value from getchave, nothing is uploaded and the files
                    // wait for a later run.
                    string chave = ClasseAssessoria.getchave();

                    if (chave == null || chave.Length == 0)
                    {
                        return;
                    }

                    // instancia Client
                    AmazonS3Config config = new AmazonS3Config();
                    config.RegionEndpoint = RegionEndpoint.USEast1;
                    // One client, fixed to the us-east-1 region, serves the whole loop.
                    var s3Client = new AmazonS3Client(ClasseAssessoria.getaccessKey(), ClasseAssessoria.getsecretKey(), config);

                    for (int i = 0; i < ArquivosEnviar.Length; i++)
                    {
                        // Set only by DoWork and cleared on the first pass, so each run shows at
                        // most one toast, such as "1 de 5" for five files.
                        if (ClasseAssessoria.inicioAplicacao == true)
                        {
                            ClasseAssessoria.inicioAplicacao = false;

                            if (MainThread.IsMainThread)
                            {
                                Android.Widget.Toast.MakeText(Android.App.Application.Context, "Easy Doc Mobile - " + "Enviando Informações pendentes: " + (i + 1).ToString() + " de " + ArquivosEnviar.Length.ToString(), Android.Widget.ToastLength.Long).Show();

                            }
                            else
                            {
                                // Copies the position into a local, so the posted callback shows
                                // the value from when it was queued.
                                int atual = i + 1;
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    // Checked again when the callback runs, since the connectivity
                                    // flag may have changed by then.
                                    if (ClasseAssessoria.possuiInternet)
                                    {
                                        Android.Widget.Toast.MakeText(Android.App.Application.Context, "Easy Doc Mobile - " + "Enviando Informações pendentes: " + atual.ToString() + " de " + ArquivosEnviar.Length.ToString(), Android.Widget.ToastLength.Long).Show();

                                    }

                                });

                            }

                        }

                        PostDados.s3trasmitework(Path.Combine(Paramsettings.cPastaEnviarWork, ArquivosEnviar[i].Name), s3Client);

                    }

                    ClasseAssessoria.inicioAplicacao = false;

                    s3Client.Dispose();
                    s3Client = null;


                }
                catch (Exception ex)
                {


                }



            }

        }

        public static void excluiarquivos()
        {

            // Work here needs both the verification folder and a connection recorded by the last
            // check; otherwise the files stay where they are.
            if (!Directory.Exists(Paramsettings.cPastaVerificarTemp))
            {
                return;
            }


            if (ClasseAssessoria.possuiInternet == false)
            {
                return;
            }


            if (ClasseAssessoria.WorkFuncionando == false)
            {
                try
                {
                    DirectoryInfo Info = new DirectoryInfo(Paramsettings.cPastaVerificarTemp);
                    FileInfo[] Arquivos = Info.GetFiles("*.*");

                    string accesskey = ClasseAssessoria.getaccessKey();
                    string accesssecret = ClasseAssessoria.getsecretKey();

                    AmazonS3Config conf = new AmazonS3Config();
                    conf.RegionEndpoint = RegionEndpoint.USEast1;
                    var s3Clienteaux = new AmazonS3Client(accesskey, accesssecret, conf);

                    for (int i = 0; i < Arquivos.Length; i++)
                    {

                        // A file that existeFileS3 reports as already in the bucket is only
                        // deleted locally.
                        if (PostDados.existeFileS3(Path.Combine(Paramsettings.cPastaVerificarTemp, Arquivos[i].Name), s3Clienteaux) == true)
                        {
                            File.Delete(Path.Combine(Paramsettings.cPastaVerificarTemp, Arquivos[i].Name));
                        }
                        else
                        {

                            try
                            {

                                // Clears any same-named file from the work folder first, because
                                // File.Move fails when the destination exists; a failure here is
                                // ignored.
                                File.Delete(Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(Arquivos[i].Name)));
                            
                            }
                            catch
                            {
                                
                            }

                            // Files not found in the bucket return to the work folder, where a
                            // later TransmiteDadosS3 call uploads them again.
                            File.Move(Path.Combine(Paramsettings.cPastaVerificarTemp, Arquivos[i].Name),
                               Path.Combine(Paramsettings.cPastaEnviarWork, Path.GetFileName(Arquivos[i].Name)));

                        }

                    }

                    s3Clienteaux.Dispose();
                    s3Clienteaux = null;


                }
                catch
                {

                }


            }

        }

    }
}
