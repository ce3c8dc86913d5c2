/*
 * Finds and stores evaluation images in folders split by the last digit of the evaluation id. A
 * lookup first tries a suffixed file name, then the bare id, and falls back to a configured
 * default image. Saving moves an uploaded temp file into the same layout, naming it with or
 * without the suffix, so the lookup can later find it.
 */
using br.ixvanor.produto.core.dominio.Core.Infra;
using br.ixvanor.produto.core.dominio.Core.Servicos;
using br.ixvanor.produto.core.dominio.Produtos.Survey.Entidades.Interfaces;
using br.ixvanor.produto.survey.dominio.Servicos;
using System.Globalization;
using System.IO;
using System.Linq;

namespace br.ixvanor.produto.survey.aplicacao.Servicos
{
    public class ServicoImagemAvaliacao : IServicoImagemAvaliacao
    {
        private readonly IServicoImagem _servicoImagem;

        public ServicoImagemAvaliacao(IServicoImagem servicoImagem)
        {
            _servicoImagem = servicoImagem;
        }

        public string ObterUrlDaImagemDaAvaliacao(IAvaliacaoPesquisa avaliacao, string sulfixo = "listagem")
        {
            return ObterUrlDaImagemDaAvaliacao(avaliacao.Id, sulfixo);
        }

        /// <summary>
        /// Example: id 1234 with suffix "listagem" searches folder DiretorioUploadAvaliacao + "4"
        /// for "1234-listagem.*", then for "1234.*", and returns the default image if both searches
        /// find nothing.
        /// </summary>
        public string ObterUrlDaImagemDaAvaliacao(int idAvaliacao, string sulfixo = "listagem")
        {
            // The id is formatted with the invariant culture, so its last character is always a
            // digit, even for 0 or a negative id.
            var ultimoCaraterDoId = idAvaliacao.ToString(CultureInfo.InvariantCulture).Last();
            var pasta = string.Format("{0}{1}", Configuracoes.DiretorioUploadAvaliacao, ultimoCaraterDoId);
            var searchPattern = string.Empty;

            // A null or empty suffix skips the suffixed search and goes straight to the bare-id
            // file.
            if (!string.IsNullOrEmpty(sulfixo))
            {
                searchPattern = string.Format("{0}-{1}.*", idAvaliacao.ToString(CultureInfo.InvariantCulture), sulfixo);

                var arquivosDoIdComSulfixo = _servicoImagem.ObterTodosArquivosDeUmDiretorio(pasta, searchPattern, SearchOption.TopDirectoryOnly);
                if (arquivosDoIdComSulfixo.Any())
                {
                    // When several files match, for example the same name with different
                    // extensions, the one the image service lists first wins. The returned value
                    // is the folder plus that file name.
                    return string.Format("{0}/{1}", pasta, Path.GetFileName(arquivosDoIdComSulfixo.First()));
                }

            }

            
            searchPattern = string.Format("{0}.*", idAvaliacao.ToString(CultureInfo.InvariantCulture));

            var arquivosDoId = _servicoImagem.ObterTodosArquivosDeUmDiretorio(pasta, searchPattern, SearchOption.TopDirectoryOnly);
            if (!arquivosDoId.Any())
            {
                // This default is used only when no image for the id exists in its folder.
                return Configuracoes.ImagemPadraoDeAvaliacao;
            }

            return string.Format("{0}/{1}", pasta, Path.GetFileName(arquivosDoId.First()));

        }

        public void SalvarImagemDaAvaliacao(IAvaliacaoPesquisa avaliacao, string pathImagemTemp, string sulfixo = null)
        {
            // Only the file name of pathImagemTemp is kept and re-rooted under the survey temp
            // directory, while the extension comes from the original path. For example, id 57 with
            // suffix "banner" and temp "x/b.png" moves to DiretorioUploadAvaliacao +
            // "7/57-banner.png".
            var pathImagemTempCompleto = string.Format("{0}{1}", Configuracoes.DiretorioUploadTempSurvey, Path.GetFileName(pathImagemTemp));
            var ultimoCaraterDoId = avaliacao.Id.ToString(CultureInfo.InvariantCulture).Last();
            var pathImagemDefinitivo = string.Empty;

            if (!string.IsNullOrEmpty(sulfixo))
            {
                pathImagemDefinitivo = string.Format("{0}{1}/{2}-{3}{4}", Configuracoes.DiretorioUploadAvaliacao, ultimoCaraterDoId, avaliacao.Id, sulfixo, Path.GetExtension(pathImagemTemp));
            }
            else
            {
                pathImagemDefinitivo = string.Format("{0}{1}/{2}{3}", Configuracoes.DiretorioUploadAvaliacao, ultimoCaraterDoId, avaliacao.Id, Path.GetExtension(pathImagemTemp));
            }

            // The move itself, and any use of the id and suffix during it, is handled by the image
            // service.
            _servicoImagem.MoverImagemTemporaria(pathImagemTempCompleto, pathImagemDefinitivo, avaliacao.Id, sulfixo);
        }
    }
}
